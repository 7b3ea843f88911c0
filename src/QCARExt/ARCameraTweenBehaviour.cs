using UnityEngine;
using System.Collections;
namespace QCARExt
{
	public class ARCameraTweenBehaviour : MonoBehaviour
	{
		bool inTweenToRealPos = false;
		
		Quaternion lastRotation = new Quaternion();
		Vector3 lastPosition = new Vector3();
		Hashtable tweenToFreePositionArgs = new Hashtable();
		
		// Use this for initialization
		void Start () {
		
		}

		void OnPreRender () {
		}
		void Update()
		{
		}
		
		/// <summary>
		/// Moves and rotates to a fixed pose over 0.5 seconds with the same argument table for both
		/// tweens.
		/// </summary>
		public void TweenToFixPosition(Vector3 pos, Vector3 rot)
		{
			Hashtable tweenArgs = new Hashtable ();
			tweenArgs.Add ("easeType", iTween.EaseType.easeInOutExpo);
			tweenArgs.Add ("time", 0.5f);
			tweenArgs.Add ("position", pos);
			tweenArgs.Add ("rotation", rot);
			iTween.MoveTo(this.gameObject, tweenArgs);
			iTween.RotateTo(this.gameObject, tweenArgs);
			// Clears the flag so TweenToRealPosition is no longer in effect.
			inTweenToRealPos = false;
		}
		
		public void TweenToRealPosition()
		{
			// Saves the current local pose as the start of the move back to the tracked pose.
			inTweenToRealPos = true;
			lastRotation = this.transform.localRotation;
			lastPosition = this.transform.localPosition;
		}
	}
}
