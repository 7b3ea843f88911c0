using System;
using UnityEngine;
using Vuforia;

namespace QCARExt
{
	/// <summary>
	/// Raises OnTargetFirstFound once, the first time its target is found, so the target's postponed
	/// content download can start.
	/// </summary>
	public class LazyDownloadTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
	{
		public ARSceneLoader SceneLoader;
		public QCARDataSetConfig DataSetConfig;
		public string TargetName;
		
		public event EventHandler<TargetFirstFoundEventArgs> OnTargetFirstFound;
		
		private TrackableBehaviour mTrackableBehaviour;
		private bool isFoundOnce = false;
		
		// Registered in Start, after the creator has set the fields and subscribed.
		void Start()
		{
			mTrackableBehaviour = GetComponent<TrackableBehaviour>();
			if (mTrackableBehaviour) {
				mTrackableBehaviour.RegisterTrackableEventHandler(this);
			}
		}
		
		public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
		{
			if (isFoundOnce)
				return;
			
			if (newStatus == TrackableBehaviour.Status.DETECTED ||
				newStatus == TrackableBehaviour.Status.TRACKED ||
				newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
				isFoundOnce = true;
				if (OnTargetFirstFound != null)
					OnTargetFirstFound(this, new TargetFirstFoundEventArgs(SceneLoader, DataSetConfig, TargetName));
			}
		}
		
		void OnDestroy()
		{
			if (mTrackableBehaviour) {
				mTrackableBehaviour.UnregisterTrackableEventHandler(this);
			}
		}
	}
}
