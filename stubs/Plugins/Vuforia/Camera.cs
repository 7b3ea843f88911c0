// Stand-in for Vuforia (QCAR): the AR camera behaviour, the camera device and the background camera (only what src/ calls).
using UnityEngine;

// While an enabled QCARBehaviour is in the scene the camera runs: the tracker updates the targets' statuses
// (at once on host calls and data set changes, and each frame here). Stopped, statuses stay as they were.
public class QCARBehaviour : MonoBehaviour
{
    internal static bool Running
    {
        get
        {
            foreach (QCARBehaviour q in Object.FindObjectsOfType<QCARBehaviour>())
                if (q != null && q.enabled && q.gameObject.activeInHierarchy) return true;
            return false;
        }
    }

    Vector3 mStartPosition;
    Quaternion mStartRotation;

    void Start()
    {
        mStartPosition = transform.localPosition;
        mStartRotation = transform.localRotation;
        if (Object.FindObjectOfType<SetBGCameraLayerBehaviour>() == null)
            new GameObject("BackgroundCamera").AddComponent<SetBGCameraLayerBehaviour>();
    }

    void OnEnable() { TrackerManager.Instance.Refresh(); }
    // A camera that stops sees nothing: its targets are lost, as the tracker reports when it stops.
    void OnDisable()
    {
        foreach (TrackableBehaviour tb in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
            if (tb != null) tb.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
    }
    // While a target is TRACKED the tracker writes the camera's local pose each frame (see TrackerHost.SetCameraPose).
    void Update()
    {
        TrackerManager.Instance.Refresh();
        foreach (TrackableBehaviour tb in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
            if (tb != null && tb.CurrentStatus == TrackableBehaviour.Status.TRACKED)
            {
                transform.localPosition = TrackerHost.CameraPosition ?? mStartPosition;
                transform.localRotation = TrackerHost.CameraPosition.HasValue ? TrackerHost.CameraRotation : mStartRotation;
                break;
            }
    }
}

// The video background camera that the AR camera creates beside itself.
public class SetBGCameraLayerBehaviour : MonoBehaviour { }

public class CameraDevice
{
    public enum FocusMode { FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO }

    private static CameraDevice sInstance;
    static CameraDevice() { Host.Resetting += () => sInstance = null; }
    public static CameraDevice Instance { get { return sInstance ?? (sInstance = new CameraDevice()); } }

    public FocusMode CurrentFocusMode { get; private set; }

    public bool SetFocusMode(FocusMode mode)
    {
        CurrentFocusMode = mode;
        Debug.Log("CameraDevice: focus mode " + mode);
        return true;
    }
}
