/*
 * Plays a video on a texture under a tracked image target and winds it down when the target is
 * lost. Vuforia calls OnTrackableStateChanged, which flips mLostTracking, toggles child renderers,
 * colliders and audio, and updates ARSceneManager and TrackableStatusHelperBehaviour. Update does
 * the per-frame work: while tracked, it loads and auto-plays, fits the quad to the video's aspect
 * ratio, sets a distance-based volume, loops up to MaxLoopCount and broadcasts VideoEnd. After a
 * loss, it fades the volume for about a second, then pauses or stops and unloads.
 * mVideoCurrentPosition carries the play position across an unload and reload, and forcePauseVideo
 * blocks auto-play after a pause or stop until the target is found again or ResumeAndShowVideo is
 * called.
 */
using System;
using UnityEngine;
using Vuforia;


namespace QCARExt
{
    public class TrackableEventHandlerVideos : MonoBehaviour, ITrackableEventHandler
    {
        private TrackableBehaviour mTrackableBehaviour;
        private DynamicVideoPlaybackBehaviour video;

        /// <summary>
        /// Starts true so Update neither loads nor plays anything before the first found event.
        /// </summary>
        private bool mLostTracking = true;
        private bool mHasBeenFound;
        /// <summary>
        /// Set only when the player's Load succeeds and cleared only when Unload succeeds; it also
        /// gates the lost-target fade in Update.
        /// </summary>
        private bool IsVideoLoaded;
        private float mSecondsSinceLost;
        private float distanceToCamera;
        /// <summary>
        /// Stored by PauseVideo and reset to zero by StopVideo; LoadVideo passes it to the player,
        /// so a reload after a pause resumes where it stopped.
        /// </summary>
        private float mVideoCurrentPosition = 0f;
        private float mCurrentVolume;
        /// <summary>
        /// Reset to 1 by each successful load and raised on each play from READY and on each replay
        /// at the end; looping continues only while it is below MaxLoopCount.
        /// </summary>
        private int playCount;
        /// <summary>
        /// Set by pause and stop so Update stops auto-playing; cleared by OnTrackingFound and by a
        /// PlayVideo call that reaches the player.
        /// </summary>
        private bool forcePauseVideo;
        /// <summary>
        /// Keeps VideoEnd from being broadcast every frame while the video sits at its end; cleared
        /// on any frame where the video is playing.
        /// </summary>
        private bool videoEndBroadcast;
        public bool autoScale = true;
        public bool autoPlay = true;
        public int MaxLoopCount = 1;
        public string RedirectUrl = String.Empty;
        /// <summary>
        /// A value of 1 doubles the quad's z scale, and a value of 2 makes LoadVideo copy Chroma,
        /// Thresh1 and Thresh2 into the material's color, _Sens and _Cutoff.
        /// </summary>
        public int Transparent;
        public Color Chroma;
        public float Thresh1;
        public float Thresh2;

        /// <summary>
        /// Raised by each successful load so the quad is resized once per load, as soon as the
        /// player reports a nonzero width and height.
        /// </summary>
        private bool WaitToSetVideoScale;

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }

            // Looked up once; with no such child, Update returns at once and the handler only
            // toggles renderers, colliders and audio.
            video = GetComponentInChildren<DynamicVideoPlaybackBehaviour>();
        }

        void Update()
        {
            if (video == null)
                return;

            // Load repectively play video before displaying video on texture
            if (!mLostTracking)
            {
                if (!IsVideoLoaded)
                {
                    // A failed Load leaves IsVideoLoaded false, so the load is retried on each
                    // tracked frame.
                    LoadVideo();
                }
                // A video paused or stopped from outside stays so until it is resumed or found again.
                if (autoPlay && !forcePauseVideo)
                {
                    // Called on every tracked frame; PlayVideo acts only on the paused, ready,
                    // ended and stopped states, so a video that is already playing is left alone.
                    PlayVideo();
                }
            }

            if ((!mLostTracking) && mHasBeenFound)
            {
                if (video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING)
                {
                    videoEndBroadcast = false;
                    // The volume falls with distance from the camera to this target's root: 1 at
                    // distance 0, 0.75 at 1000 units, and 0.5 from 2000 units on, because the
                    // clamped factor is halved.
                    distanceToCamera = Vector3.Distance(Camera.main.transform.position, transform.root.position);
                    mCurrentVolume = 1f - Mathf.Clamp01(distanceToCamera * 0.0005f) * 0.5f;
                    video.VideoPlayer.SetVolume(mCurrentVolume);

                    // Video on texture can only get width and height after playing started
                    if (WaitToSetVideoScale)
                    {
                        float videoWidth = video.VideoPlayer.GetVideoWidth();
                        float videoHeight = video.VideoPlayer.GetVideoHeight();
                        if ((videoWidth > 0) && (videoHeight > 0))
                        {
                            var scale = Vector3.one;

                            if (autoScale)
                            {
                                scale *= .1f;
                            }
                            var scaleunit = Transparent == 1 ? 2 : 1;
                            // Landscape video keeps x at scale and shrinks z by height over width.
                            // For 1920 by 1080 with autoScale, this gives (-0.1, 0.1, 0.05625), or
                            // a z of 0.1125 when Transparent is 1. The negative x mirrors the
                            // quad.
                            if (videoWidth > videoHeight)
                            {
                                video.gameObject.transform.localScale = new Vector3(-scale.x, scale.y, videoHeight / videoWidth * scale.z * scaleunit);
                            }
                            else
                            {
                                // Portrait video keeps z and shrinks x by width over height
                                // instead.
                                video.gameObject.transform.localScale = new Vector3(-videoWidth / videoHeight * scale.x, scale.y, scale.z * scaleunit);
                            }
                            // Expects a TrackableStatusHelperBehaviour on this object;
                            // user-defined targets get half the size and a -90 degree turn about
                            // y.
                            if (gameObject.GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined)
                            {
                                Vector3 localScale = video.gameObject.transform.localScale;
                                video.gameObject.transform.localScale = new Vector3(localScale.x * 0.5f, localScale.y * 0.5f, localScale.z * 0.5f);
                                video.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
                            }
                            // Cleared only after a nonzero size is read, so a zero report is tried
                            // again on the next frame.
                            WaitToSetVideoScale = false;
                        }
                    }
                }
                else if (video.CurrentState == DynamicVideoPlayerHelper.MediaState.REACHED_END)
                {
                    // Replay video if it reaches the end
                    if (playCount < MaxLoopCount)
                    {
                        if (Config.EnableDebugLog())
                            Debug.Log("Video Has ended, playing again");
                        // Replays from the start; this branch and the REACHED_END branch in
                        // PlayVideo share playCount.
                        video.VideoPlayer.Play(false, 0f);
                        playCount++;
                    }
                    else if (RedirectUrl != null && RedirectUrl != string.Empty && !videoEndBroadcast)
                    {
                        // With no RedirectUrl the video just stays at its end. Otherwise this
                        // event is broadcast once each time the video reaches its end.
                        PlayMakerFSM.BroadcastEvent("VideoEnd");
                        videoEndBroadcast = true;
                    }
                }
            }

            // Handling with target lost
            if ((mHasBeenFound) && (mLostTracking) && (IsVideoLoaded))
            {
                // Descrease volume to zero first before completely pause it
                if (video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING)
                {
                    // The volume drops by one for each second of loss, starting from the last
                    // distance-based value, so a volume of 0.75 is silent after 0.75 seconds.
                    video.VideoPlayer.SetVolume(Mathf.Clamp01(mCurrentVolume - mSecondsSinceLost));
                }

                // After one second lost, a playing video is paused so its position is kept, an
                // ended one is stopped so the next load starts at zero, and the player is
                // unloaded.
                if (mSecondsSinceLost > 1f)
                {
                    if (video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING)
                    {
                        PauseVideo();
                    }
                    else if (video.CurrentState == DynamicVideoPlayerHelper.MediaState.REACHED_END)
                    {
                        StopVideo();
                    }
                    // A successful unload clears IsVideoLoaded, which ends this block until the
                    // next load; a failed one repeats on every frame.
                    UnLoadVideo();
                }
                mSecondsSinceLost += Time.deltaTime;
            }
        }

        // implementation of the ITrackableEventHandler function called when the
        // tracking state changes.
        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            // Only DETECTED and TRACKED count as found; EXTENDED_TRACKED and every other status
            // run OnTrackingLost.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }

        public bool IsInTracking()
        {
            return !mLostTracking;
        }

        private void LoadVideo()
        {
            if (video != null && !IsVideoLoaded)
            {
                // Tells the player only whether looping is allowed. Load resumes from the last paused
                // position.
                var looping = MaxLoopCount > 0;
                if (video.VideoPlayer.Load(video.m_path, DynamicVideoPlayerHelper.MediaType.ON_TEXTURE, looping, mVideoCurrentPosition))
                {
                    if (Config.EnableDebugLog())
                        Debug.Log("Loaded Video: " + video.m_path);
                    IsVideoLoaded = true;
                    GetComponent<TrackableStatusHelperBehaviour>().IsARContentLoaded = true;
                    WaitToSetVideoScale = true;
                    // If the first play comes from READY, PlayVideo raises this to 2 at once. With
                    // MaxLoopCount 3, one replay then follows at the end, reaching 3, and the next
                    // end stops looping.
                    playCount = 1;

                    if (Transparent == 2)
                    {
                        video.renderer.material.color = Chroma;
                        video.renderer.material.SetFloat("_Sens", Thresh1);
                        video.renderer.material.SetFloat("_Cutoff", Thresh2);
                    }
                    GetComponent<TrackableStatusHelperBehaviour>().IsARContentLoaded = true;
                }
            }
        }

        private void UnLoadVideo()
        {
            // Expects a video child; IsVideoLoaded and the helper flag change only when Unload
            // reports success.
            if (video.VideoPlayer.Unload())
            {
                if (Config.EnableDebugLog())
                    Debug.Log("UnLoad Video: " + video.m_path);
                IsVideoLoaded = false;
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentLoaded = false;
            }
        }


        private void PlayVideo()
        {
            // Does nothing, not even clearing forcePauseVideo, until the player reports it can
            // play on a texture.
            if (video != null && video.VideoPlayer.IsPlayableOnTexture())
            {
                var currentStatus = video.VideoPlayer.GetStatus();
                // Both states resume at the player's current position; only READY adds to
                // playCount.
                if (currentStatus == DynamicVideoPlayerHelper.MediaState.PAUSED || currentStatus == DynamicVideoPlayerHelper.MediaState.READY)
                {
                    // Resume from pause status
                    video.VideoPlayer.Play(false, video.VideoPlayer.GetCurrentPosition());
                    if (currentStatus == DynamicVideoPlayerHelper.MediaState.READY)
                    {
                        playCount++;
                    }
                }
                else if (currentStatus == DynamicVideoPlayerHelper.MediaState.REACHED_END)
                {
                    // Replay video if it reaches the end
                    if (playCount < MaxLoopCount)
                    {
                        if (Config.EnableDebugLog())
                            Debug.Log("Video Has ended, playing again");
                        video.VideoPlayer.Play(false, 0f);
                        playCount++;
                    }
                }
                else if (currentStatus == DynamicVideoPlayerHelper.MediaState.STOPPED)
                {
                    if (Config.EnableDebugLog())
                        Debug.Log("Video Has stopped, now playing again");
                    // A stopped video restarts from zero without adding to playCount.
                    video.VideoPlayer.Play(false, 0f);
                }

                forcePauseVideo = false;
            }
        }

        private void PauseVideo()
        {
            // Only a playing video is paused; otherwise forcePauseVideo stays unchanged and Update
            // keeps auto-playing.
            if (video != null && video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING)
            {
                // Store current position in video
                mVideoCurrentPosition = video.VideoPlayer.GetCurrentPosition();

                // Pause the video
                video.VideoPlayer.Pause();
                forcePauseVideo = true;
            }
        }

        private void StopVideo()
        {
            if (video != null)
            {
                // Resets the stored position so the next load starts from the beginning.
                mVideoCurrentPosition = 0.0f;
                video.VideoPlayer.Stop();
                forcePauseVideo = true;
            }
        }

        // These could be called outside 
        public void PauseAndHideVideo()
        {
            if (video != null)
            {
                // Expects a Renderer and a Collider on the video object; the pause below takes
                // effect only if the video is playing.
                video.gameObject.GetComponent<Renderer>().enabled = false;
                video.gameObject.GetComponent<Collider>().enabled = false;
            }
            PauseVideo();
        }

        public void StopAndHideVideo()
        {
            if (video != null)
            {
                video.gameObject.GetComponent<Renderer>().enabled = false;
                video.gameObject.GetComponent<Collider>().enabled = false;
            }
            StopVideo();
        }

        public void ResumeAndShowVideo()
        {
            // Does nothing while the target is lost; PlayVideo clears forcePauseVideo, so Update
            // resumes auto-playing.
            if (!mLostTracking)
            {
                PlayVideo();

                if (video != null)
                {
                    video.gameObject.GetComponent<Renderer>().enabled = true;
                    video.gameObject.GetComponent<Collider>().enabled = true;
                }
            }
        }

        public void SwitchVideo(string name)
        {
            // If this unload fails, IsVideoLoaded stays true and the LoadVideo call below skips
            // the new path.
            UnLoadVideo();
            // Switch the video
            if (video != null)
            {
                // The new path is loaded at mVideoCurrentPosition, which still holds the last
                // position stored for the previous video.
                video.m_path = name;
            }
            // Reload the video
            LoadVideo();
        }

        private void OnTrackingFound()
        {
            var rendererComponents = GetComponentsInChildren<Renderer>();
            var colliderComponents = GetComponentsInChildren<Collider>();
            var audioSources = GetComponentsInChildren<AudioSource>();

            // Enable rendering:
            foreach (var component in rendererComponents)
                component.enabled = true;

            // Enable colliders:
            foreach (var component in colliderComponents)
                component.enabled = true;

            // Play audio when target is found
            foreach (var component in audioSources)
                component.audio.Play();

            if (Config.EnableDebugLog())
                Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");

            // Cleared before loading, so a video paused or stopped by an earlier loss or call
            // auto-plays again.
            forcePauseVideo = false;
            // Loads before the activation below, because the IsARContentActivated setter ignores
            // activation until IsARContentLoaded is true.
            LoadVideo();
            mHasBeenFound = true;

            mLostTracking = false;

            // Make sure the current target is indicated the real coming video
            ARSceneManager.Instance.ImageTargetWithARContentActivated = gameObject;
            if (GetComponent<TrackableStatusHelperBehaviour>() != null)
            {
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentActivated = true;
            }
        }


        private void OnTrackingLost()
        {
            var rendererComponents = GetComponentsInChildren<Renderer>();
            var colliderComponents = GetComponentsInChildren<Collider>();
            var audioSources = GetComponentsInChildren<AudioSource>();

            // Disable rendering:
            foreach (var component in rendererComponents)
                component.enabled = false;

            // Disable colliders:
            foreach (var component in colliderComponents)
                component.enabled = false;

            // Pause audio when target is lost
            foreach (var component in audioSources)
                component.audio.Pause();

            if (Config.EnableDebugLog())
                Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");

            // Starts the timer that Update uses to fade the volume and, after one second, to pause
            // or stop and unload.
            mLostTracking = true;
            mSecondsSinceLost = 0;

            // Clears the scene manager's activated target, whichever target it holds.
            ARSceneManager.Instance.ImageTargetWithARContentActivated = null;
            if (GetComponent<TrackableStatusHelperBehaviour>() != null)
            {
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentActivated = false;
            }
        }

        void OnEnable()
        {
        }

        void OnDestroy()
        {
            if (mTrackableBehaviour != null)
            {
                // Unregisters so the trackable keeps no reference to this destroyed handler.
                mTrackableBehaviour.UnregisterTrackableEventHandler(this);
            }
        }
    }
}
