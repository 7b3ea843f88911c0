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
        public event EventCallback OnARContentdDisactivated;
        public delegate void EventCallback(GameObject sender);

        public bool IsInTracking = false;
        public bool IsARContentDownloaded = false;
        public bool IsUserDefined = false;

        public bool IsARContendLoaded
        {
            get
            {
                return isARContendLoaded;
            }
            // Loading content while the target is tracked activates it straight away. Unloading
            // never deactivates it here.
            set
            {
                isARContendLoaded = value;
                // If target is in tracking and ARContent is created then set ARContentActivated to true
                if (IsInTracking && isARContendLoaded)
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
                if (!isARContentActivated && IsARContendLoaded && value)
                {
                    isARContentActivated = true;
                    if (OnARContentActivated != null)
                        OnARContentActivated(gameObject);
                }
                else if (isARContentActivated && !value)
                {
                    isARContentActivated = false;
                    if (OnARContentdDisactivated != null)
                        OnARContentdDisactivated(gameObject);
                }
            }
        }

        public string dataSetId;
        public string markerName;
        private bool isARContendLoaded = false;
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
