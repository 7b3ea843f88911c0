using UnityEngine;

public class GifAnimatorMessageAdaptorV1 : MonoBehaviour {

	public PlayMakerFSM fsm;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// The FSM must define the int curGifFrameIdx and handle NewGifFrame. The index is set before
	/// the event so the state reads the new frame.
	/// </summary>
	void OnGIF_SetFrame(object val) {
		var frame = (val as zneGIF.Frame);
		if(fsm != null) {
			fsm.FsmVariables.GetFsmInt("curGifFrameIdx").Value = frame._index;
			fsm.SendEvent("NewGifFrame");
			Debug.Log("Got new gif frame " + frame._index);
		}
	}
}
