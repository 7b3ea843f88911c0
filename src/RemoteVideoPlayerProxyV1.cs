/*
 * Creates a remote video player from the SelfDownloadRemoteVideo prefab in Awake. It parents the
 * player here with an identity local transform and passes it the inspector settings. Play,
 * Restart, Pause and Stop then forward to that player, and each does nothing while RemoteVideo is
 * null.
 */
using UnityEngine;

public class RemoteVideoPlayerProxyV1 : MonoBehaviour {
	
	public int lowResVideoId;
	public int highResVideoId;
	public int TransparentType;
	public Color Chroma;
	public float Thresh1;
	public float Thresh2;
	public bool FullScreen;

	public bool AutoPlay = true;
	public int Loop = 1;
	
	public AbstractRemoteVideoPlayerBehaviour RemoteVideo;

	public void Play(){
		if(RemoteVideo != null){
			var pos = RemoteVideo.GetCurrentPosition();
			// A position at or past the length counts as finished, so playback restarts from 0.
			// For example, a position of 12 with a length of 12 plays from 0, while a position of
			// 5 resumes at 5.
			if (pos >= RemoteVideo.GetVideoLength())
				RemoteVideo.Play(FullScreen, 0f);
			else
				RemoteVideo.Play(FullScreen, pos);
		}
	}

	public void Restart(){
		if(RemoteVideo != null){
			RemoteVideo.SeekTo(0f);
			// Unlike Play, this always plays windowed and ignores FullScreen.
			RemoteVideo.Play(false, 0f);
		}
	}

	public void Pause(){
		if(RemoteVideo != null)
			RemoteVideo.Pause();
	}

	public void Stop(){
		if(RemoteVideo != null){
			// Seeking to 0 first means a later Play reads position 0 and starts from the
			// beginning.
			RemoteVideo.SeekTo(0f);
			RemoteVideo.Stop();
		}
	}
	
	/// <summary>
	/// Running in Awake means RemoteVideo exists before any component's Start can call these
	/// methods.
	/// </summary>
	void Awake () {
		Object remoteVideoPrefab = Resources.Load("SelfDownloadRemoteVideo");
		GameObject go = Instantiate(remoteVideoPrefab) as GameObject;
		RemoteVideo = go.GetComponent<AbstractRemoteVideoPlayerBehaviour>();
		RemoteVideo.gameObject.transform.parent = this.gameObject.transform;
		RemoteVideo.gameObject.transform.localScale = Vector3.one;
		RemoteVideo.gameObject.transform.localPosition = Vector3.zero;
		RemoteVideo.gameObject.transform.localRotation = Quaternion.identity;
		RemoteVideo.SetVideoInfo(lowResVideoId, highResVideoId, AutoPlay, Loop, TransparentType, Chroma, Thresh1, Thresh2, FullScreen);
		RemoteVideo.gameObject.SetActive(true);
	}

    // Update is called once per frame
	void Update () {
	}
}
