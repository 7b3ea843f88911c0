// Stand-in for Vuforia's video-playback plugin (the phone's media player): DynamicVideoPlayerHelper and
// DynamicVideoPlaybackBehaviour (not a decoder; only what src/ calls). Size and length are constants; the position
// moves with game time while PLAYING and the state turns REACHED_END at the end.
using System.IO;
using UnityEngine;

/// <summary>
/// Width, Height and Length are the same for every file that loads, whereas the real helper reports
/// the loaded video's own size and duration.
/// </summary>
public class DynamicVideoPlayerHelper
{
    public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR }
    public enum MediaType { ON_TEXTURE, FULLSCREEN }

    public const int Width = 640, Height = 360;
    public const float Length = 10f;

    private MediaState mState = MediaState.NOT_READY;
    private MediaType mType;
    private float mPosition, mStartTime, mVolume = 1f;

    private bool Loaded { get { return mState != MediaState.NOT_READY && mState != MediaState.ERROR; } }
    public float Volume { get { return mVolume; } }

    private void Advance()
    {
        if (mState != MediaState.PLAYING) return;
        float now = Time.time;
        mPosition += now - mStartTime;
        mStartTime = now;
        if (mPosition >= Length) { mPosition = Length; mState = MediaState.REACHED_END; }
    }

    // Fails for a missing file. With playOnTextureImmediately it starts playing on the texture from seekPosition.
    public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition)
    {
        Unload();
        if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) { mState = MediaState.ERROR; return false; }
        mType = requestedType;
        mState = MediaState.READY;
        mPosition = Mathf.Clamp(seekPosition, 0f, Length);
        if (playOnTextureImmediately && IsPlayableOnTexture()) Start();
        return true;
    }

    public bool Unload()
    {
        mState = MediaState.NOT_READY;
        mPosition = 0f;
        return true;
    }

    public bool IsPlayableOnTexture() { return Loaded && mType != MediaType.FULLSCREEN; }

    public MediaState GetStatus() { Advance(); return mState; }

    public int GetVideoWidth() { return Loaded ? Width : 0; }
    public int GetVideoHeight() { return Loaded ? Height : 0; }
    public float GetLength() { return Loaded ? Length : 0f; }
    public float GetCurrentPosition() { Advance(); return mPosition; }

    public bool Play(bool fullScreen, float seekPosition)
    {
        if (!Loaded || (fullScreen && mType == MediaType.ON_TEXTURE)) return false;
        Advance();
        if (seekPosition >= 0f) mPosition = Mathf.Clamp(seekPosition, 0f, Length);
        if (mPosition >= Length) mPosition = 0f;
        Start();
        return true;
    }

    private void Start() { mState = MediaState.PLAYING; mStartTime = Time.time; }

    public bool Pause()
    {
        Advance();
        if (mState != MediaState.PLAYING) return false;
        mState = MediaState.PAUSED;
        return true;
    }

    public bool Stop()
    {
        if (!Loaded) return false;
        mState = MediaState.STOPPED;
        mPosition = 0f;
        return true;
    }

    public bool SeekTo(float position)
    {
        if (!Loaded) return false;
        Advance();
        mPosition = Mathf.Clamp(position, 0f, Length);
        mStartTime = Time.time;
        return true;
    }

    public bool SetVolume(float value)
    {
        if (!Loaded) return false;
        mVolume = Mathf.Clamp01(value);
        return true;
    }
}

// Holds a player for the video at m_path (loaded by whoever drives it) and reads its state each frame.
public class DynamicVideoPlaybackBehaviour : MonoBehaviour
{
    public string m_path = "";

    private DynamicVideoPlayerHelper mVideoPlayer;
    private DynamicVideoPlayerHelper.MediaState mCurrentState = DynamicVideoPlayerHelper.MediaState.NOT_READY;

    public DynamicVideoPlayerHelper VideoPlayer
    {
        get { return mVideoPlayer ?? (mVideoPlayer = new DynamicVideoPlayerHelper()); }
    }

    public DynamicVideoPlayerHelper.MediaState CurrentState { get { return mCurrentState; } }

    void Awake() { mVideoPlayer = new DynamicVideoPlayerHelper(); }
    void Update() { mCurrentState = VideoPlayer.GetStatus(); }
    void OnDestroy() { if (mVideoPlayer != null) mVideoPlayer.Unload(); }
}
