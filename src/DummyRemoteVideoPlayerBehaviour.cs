/*
 * Stands in for a remote video player. It copies the settings given to SetVideoInfo and
 * SetLoopCount into public fields, and keeps a private playing flag that Play sets and Pause and
 * Stop clear. Its size, length and position queries report zero, its status queries report false,
 * and its other commands return true without doing anything else, so a caller such as a proxy
 * always gets fixed answers.
 */
using UnityEngine;

public class DummyRemoteVideoPlayerBehaviour : AbstractRemoteVideoPlayerBehaviour {

	public int LowResVideoId;
	public int HighResVideoId;
	public int TransparentType;
	public Color Chroma;
	public float Thresh1;
	public float Thresh2;
	public bool FullScreen;

	/// <summary>
	/// Set to true by Play and to false by Pause or Stop; IsPlaying returns false without reading
	/// it.
	/// </summary>
	private bool isPlaying;

	public bool AutoPlay = true;
	public int Loop = 1;
	
	/// <summary>
	/// Copies each argument into the public field of the same name, and nothing reacts to the new
	/// values.
	/// </summary>
	public override void SetVideoInfo(int lowResVideoId, int highResVideoId, bool autoPlay, int loop, int transparentType, Color chroma, float thresh1, float thresh2, bool fullScreen){
		this.LowResVideoId = lowResVideoId;
		this.HighResVideoId = highResVideoId;
		this.AutoPlay = autoPlay;
		this.Loop = loop;
		this.TransparentType = transparentType;
		this.Chroma = chroma;
		this.Thresh1 = thresh1;
		this.Thresh2 = thresh2;
		this.FullScreen = fullScreen;
	}
	
	public override void SetAutoPlay(bool auto){
	}
	
	public override void SetLoopCount(int loop){
		Loop = loop;
	}
	
	public override bool SetVolume(float value){
		return true;
	}
	
	public override int GetVideoWidth(){
		return 0;
	}
	
	public override int GetVideoHeight(){
		return 0;
	}
	
	public override float GetVideoLength(){
		return 0f;
	}
	
	public override float GetCurrentPosition(){
		return 0;
	}
	
	public override bool IsPlaying(){
		return false;
	}

	public override bool IsDownloaded(){
		return false;
	}

	public override bool Play(bool fullscreen, float pos){
		isPlaying = true;
		return isPlaying;
	}
	
	public override bool Pause(){
		isPlaying = false;
		return true;
	}
	
	public override bool Stop(){
		isPlaying = false;
		return true;
	}
	
	public override bool SeekTo(float position){
		return true;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
