/*
 * Shows this object's child renderers and colliders only while the parent's
 * TrackableStatusHelperBehaviour reports tracking, and hides them otherwise; isShow keeps Show
 * from running every frame.
 */
using UnityEngine;
namespace QCARExt
{
	public class ARContentLoadingController : MonoBehaviour {
		TrackableStatusHelperBehaviour trackableStatusTracker;
		
		bool isShow = false;
		
		// Use this for initialization
		void Start () {
			trackableStatusTracker = transform.parent.GetComponent<TrackableStatusHelperBehaviour>();
			Show (isShow);
		}
		
		// Update is called once per frame
		void Update () {
			if (trackableStatusTracker != null && trackableStatusTracker.IsInTracking)
			{
				if (!isShow)
				{
					Show(true);
				}
			}
			else
			{
				if (isShow)
				{
					Show(false);
				}
			}
		}
		void Show(bool isShow)
		{
			// Passing true also reaches inactive children, so their components are already set
			// when they are activated.
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			Collider[] colliders = GetComponentsInChildren<Collider>(true);
			
			foreach (Renderer rendererComponent in renderers) {
				rendererComponent.enabled = isShow;
			}
			
			foreach (Collider colliderComponent in colliders) {
				colliderComponent.enabled = isShow;
			}

			this.isShow = isShow;
		}
	}
}
