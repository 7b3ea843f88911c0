using UnityEngine;

/// <summary>
/// Base of the remote video players: RemoteVideoPlayerProxyV1 drives whichever one its prefab
/// carries through these methods, as AbstractRemoteTextureBehaviour does for textures.
/// </summary>
public abstract class AbstractRemoteVideoPlayerBehaviour : MonoBehaviour {

	/// <summary>
	/// Gives the player its video ids and display settings.
	/// </summary>
	public abstract void SetVideoInfo(int lowResVideoId, int highResVideoId, bool autoPlay, int loop, int transparentType, Color chroma, float thresh1, float thresh2, bool fullScreen);

	public abstract void SetAutoPlay(bool auto);

	public abstract void SetLoopCount(int loop);

	public abstract bool SetVolume(float value);

	public abstract int GetVideoWidth();

	public abstract int GetVideoHeight();

	public abstract float GetVideoLength();

	public abstract float GetCurrentPosition();

	public abstract bool IsPlaying();

	public abstract bool IsDownloaded();

	public abstract bool Play(bool fullscreen, float pos);

	public abstract bool Pause();

	public abstract bool Stop();

	public abstract bool SeekTo(float position);
}
