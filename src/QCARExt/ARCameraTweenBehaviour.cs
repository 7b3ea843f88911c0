/*
 * Moves the camera to a fixed pose through iTween, or eases it back to the pose that tracking
 * writes: TweenToRealPosition saves the current pose and time, and OnPreRender blends from that
 * saved pose for 0.5 seconds.
 */
using UnityEngine;
using System.Collections;
namespace QCARExt
{
	public class ARCameraTweenBehaviour : MonoBehaviour
	{
		bool inTweenToRealPos = false;
		
		Quaternion lastRotation = new Quaternion();
		Vector3 lastPosition = new Vector3();
		float lastTime = 0f;
		Hashtable tweenToFreePositionArgs = new Hashtable();
		
		// Use this for initialization
		void Start () {
		
		}

		// After the tracker wrote this frame's pose: blends from the saved pose to it over 0.5 seconds,
		// with the forward tween's easeInOutExpo.
		void OnPreRender () {
			if (!inTweenToRealPos)
				return;
			float p = Mathf.Clamp01 ((Time.time - lastTime) / 0.5f);
			// At p = 0.25 the weight is 0.5 * 2^-5, about 0.016; at p = 0.5 it is exactly 0.5; the
			// ends 0 and 1 pass through unchanged.
			float ease = p <= 0f || p >= 1f ? p : p < 0.5f ? 0.5f * Mathf.Pow (2f, 20f * p - 10f) : 1f - 0.5f * Mathf.Pow (2f, -20f * p + 10f);
			this.transform.localPosition = Vector3.Lerp (lastPosition, this.transform.localPosition, ease);
			this.transform.localRotation = Quaternion.Slerp (lastRotation, this.transform.localRotation, ease);
			if (p >= 1f)
				inTweenToRealPos = false;
		}
		void Update()
		{
		}
		
		public void TweenToFixPosition(Vector3 pos, Vector3 rot)
		{
			Hashtable tweenArgs = new Hashtable ();
			tweenArgs.Add ("easeType", iTween.EaseType.easeInOutExpo);
			tweenArgs.Add ("time", 0.5f);
			tweenArgs.Add ("position", pos);
			tweenArgs.Add ("rotation", rot);
			iTween.MoveTo(this.gameObject, tweenArgs);
			iTween.RotateTo(this.gameObject, tweenArgs);
			// Ends any blend in progress, so OnPreRender stops pulling toward the tracked pose
			// while iTween runs.
			inTweenToRealPos = false;
		}
		
		public void TweenToRealPosition()
		{
			inTweenToRealPos = true;
			lastRotation = this.transform.localRotation;
			lastPosition = this.transform.localPosition;
			lastTime = Time.time;
		}
	}
}
