using UnityEngine;
using Vuforia;


namespace QCARExt
{
    /// <summary>
    /// Mirrors the tracking state of one target for other scripts. OnARContentActivated fires only
    /// once the target is both tracked and its content is loaded.
    /// </summary>
    public class TrackableStatusHelperBehaviour : MonoBehaviour, ITrackableEventHandler
    {
        // Events to inform when the target is tracked, untracked and activated for AR content
        public event EventCallback OnFound;
        public event EventCallback OnLost;
        public event EventCallback OnARContentActivated;
        public event EventCallback OnARContentDeactivated;
        public delegate void EventCallback(GameObject sender);

        public bool IsInTracking = false;
        public bool IsARContentDownloaded = false;
        public bool IsUserDefined = false;

        public bool IsARContentLoaded
        {
            get
            {
                return isARContentLoaded;
            }
            // Loading content while the target is tracked activates it straight away. Unloading
            // never deactivates it here.
            set
            {
                isARContentLoaded = value;
                // If target is in tracking and ARContent is created then set ARContentActivated to true
                if (IsInTracking && isARContentLoaded)
                {
                    IsARContentActivated = true;
                }
            }
        }

        public bool IsARContentActivated
        {
            get
            {
                return isARContentActivated;
            }
            // Activation is ignored until content is loaded, and it fires only on a false-to-true
            // change. A repeated value changes nothing.
            set
            {
                // If target ARContent is loaded and target is now showing the AR content activate event listeners
                if (!isARContentActivated && IsARContentLoaded && value)
                {
                    isARContentActivated = true;
                    if (OnARContentActivated != null)
                        OnARContentActivated(gameObject);
                }
                else if (isARContentActivated && !value)
                {
                    isARContentActivated = false;
                    if (OnARContentDeactivated != null)
                        OnARContentDeactivated(gameObject);
                }
            }
        }

        public string dataSetId;
        public string markerName;
        private bool isARContentLoaded = false;
        private bool isARContentActivated = false;
        private TrackableBehaviour mTrackableBehaviour;

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
            // A find sets the global ImageTargetInTracking; a loss clears it only while it names
            // this target.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                IsInTracking = true;
                ARSceneManager.Instance.ImageTargetInTracking = gameObject;
                if (OnFound != null)
                    OnFound(gameObject);
            }
            else
            {
                IsInTracking = false;
                if (ARSceneManager.Instance.ImageTargetInTracking == gameObject)
                    ARSceneManager.Instance.ImageTargetInTracking = null;
                if (OnLost != null)
                    OnLost(gameObject);
            }
        }
    }
}
