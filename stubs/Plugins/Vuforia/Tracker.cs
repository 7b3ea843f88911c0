// Stand-in for Vuforia (QCAR): tracker manager, image tracker and its target builder, data sets, state manager,
// plus TrackerHost, the host's stand-in for what the camera sees (not the tracker; only what src/ calls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class QCARUnity
{
    public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }
}

public class TrackerManager
{
    private static TrackerManager sInstance;
    static TrackerManager() { Host.Resetting += () => sInstance = null; }
    public static TrackerManager Instance { get { return sInstance ?? (sInstance = new TrackerManager()); } }

    private readonly ImageTracker mImageTracker = new ImageTracker();
    private readonly StateManager mStateManager = new StateManager();
    internal readonly HashSet<string> SeenTargets = new HashSet<string>();

    public T GetTracker<T>() where T : class { return mImageTracker as T; }
    public StateManager GetStateManager() { return mStateManager; }

    // Sets every target's status from what the camera sees; nothing changes while no camera runs.
    internal void Refresh()
    {
        if (!QCARBehaviour.Running) return;
        foreach (TrackableBehaviour tb in mStateManager.GetTrackableBehaviours())
        {
            ImageTarget t = tb.Target;
            bool active = t != null && t.Owner != null && t.Owner.Active;
            TrackableBehaviour.Status s = TrackableBehaviour.Status.NOT_FOUND;
            if (active && SeenTargets.Contains(t.Name)) s = TrackableBehaviour.Status.TRACKED;
            else if (active && t.ExtendedTracking && TrackableBehaviour.IsFound(tb.CurrentStatus))
                s = TrackableBehaviour.Status.EXTENDED_TRACKED;
            if (tb != null) tb.SetStatus(s);
        }
    }
}

// The host's control of the camera image: which targets the camera sees.
public static class TrackerHost
{
    internal static Vector3? CameraPosition;
    internal static Quaternion CameraRotation;
    static TrackerHost() { Host.Resetting += () => CameraPosition = null; }

    // Sets the AR camera's local pose that the tracker writes each frame while a target is TRACKED
    // (until set: the pose the camera had when it started).
    public static void SetCameraPose(Vector3 position, Quaternion rotation) { CameraPosition = position; CameraRotation = rotation; }

    // Marks the target seen (found) or not; while a camera runs, the behaviours of that target in active data sets
    // turn TRACKED or NOT_FOUND (EXTENDED_TRACKED once extended tracking started) and tell their handlers.
    // Returns how many of those behaviours are now in the asked state.
    public static int SetTargetStatus(string targetName, bool found)
    {
        TrackerManager tm = TrackerManager.Instance;
        if (found) tm.SeenTargets.Add(targetName); else tm.SeenTargets.Remove(targetName);
        tm.Refresh();
        return tm.GetStateManager().GetTrackableBehaviours().Count(tb => tb.TrackableName == targetName
            && tb.Target.Owner != null && tb.Target.Owner.Active
            && (tb.CurrentStatus == TrackableBehaviour.Status.TRACKED) == found);
    }
}

public class StateManager
{
    private readonly List<TrackableBehaviour> mBehaviours = new List<TrackableBehaviour>();

    internal void Add(TrackableBehaviour tb) { mBehaviours.Add(tb); }

    public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
    {
        mBehaviours.RemoveAll(tb => tb == null);
        return mBehaviours.ToArray();
    }

    public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects = true)
    {
        foreach (TrackableBehaviour tb in mBehaviours.Where(b => b.Trackable == trackable).ToArray())
        {
            mBehaviours.Remove(tb);
            if (tb == null) continue;
            if (destroyGameObjects) Object.Destroy(tb.gameObject); else Object.Destroy(tb);
        }
    }
}

public class TrackableSource
{
    internal readonly string Name;
    internal readonly float Width;
    internal TrackableSource(string name, float width) { Name = name; Width = width; }
}

// Builds a user-defined target from the camera frame (needs a running camera); the source is ready at once.
public class ImageTargetBuilder
{
    public enum FrameQuality { FRAME_QUALITY_NONE = -1, FRAME_QUALITY_LOW, FRAME_QUALITY_MEDIUM, FRAME_QUALITY_HIGH }

    private bool mScanning;
    private TrackableSource mSource;

    public void StartScan() { mScanning = true; }
    public void StopScan() { mScanning = false; }

    public FrameQuality GetFrameQuality()
    {
        return mScanning && QCARBehaviour.Running ? FrameQuality.FRAME_QUALITY_HIGH : FrameQuality.FRAME_QUALITY_NONE;
    }

    public bool Build(string targetName, float sceenSizeWidth)
    {
        mSource = null;
        if (string.IsNullOrEmpty(targetName) || !QCARBehaviour.Running) return false;
        mSource = new TrackableSource(targetName, sceenSizeWidth);
        return true;
    }

    public TrackableSource GetTrackableSource() { return mSource; }
}

public class ImageTracker
{
    private readonly List<DataSet> mDataSets = new List<DataSet>();
    private readonly ImageTargetBuilder mBuilder = new ImageTargetBuilder();

    public ImageTargetBuilder ImageTargetBuilder { get { return mBuilder; } }

    public DataSet CreateDataSet()
    {
        DataSet ds = new DataSet();
        mDataSets.Add(ds);
        return ds;
    }

    public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
    {
        if (dataSet == null || dataSet.Active || !mDataSets.Contains(dataSet)) return false;
        if (destroyTrackables) dataSet.DestroyAllTrackables(true);
        mDataSets.Remove(dataSet);
        foreach (ImageTarget t in dataSet.Targets) t.Owner = null;
        return true;
    }

    // Activation gives each target without one a GameObject (named after the target) with an ImageTargetBehaviour.
    public bool ActivateDataSet(DataSet dataSet)
    {
        if (dataSet == null || dataSet.Active || !mDataSets.Contains(dataSet)) return false;
        dataSet.Active = true;
        StateManager sm = TrackerManager.Instance.GetStateManager();
        foreach (ImageTarget t in dataSet.Targets)
            if (!sm.GetTrackableBehaviours().Any(tb => tb.Target == t)) DataSet.AddBehaviour(t, new GameObject(t.Name));
        TrackerManager.Instance.Refresh();
        return true;
    }

    public bool DeactivateDataSet(DataSet dataSet)
    {
        if (dataSet == null || !dataSet.Active) return false;
        dataSet.Active = false;
        TrackerManager.Instance.Refresh();
        return true;
    }

    public IEnumerable<DataSet> GetDataSets() { return mDataSets.ToArray(); }
}

public class DataSet
{
    internal readonly List<ImageTarget> Targets = new List<ImageTarget>();
    internal bool Active;
    private string mPath = "";

    public string Path { get { return mPath; } }

    // Reads the data set XML (every <ImageTarget name=".." size="w h"/>); the .dat beside it must exist.
    public bool Load(string path, QCARUnity.StorageType storageType)
    {
        if (string.IsNullOrEmpty(path) || Active) return false;
        string full = storageType == QCARUnity.StorageType.STORAGE_ABSOLUTE ? path
            : System.IO.Path.Combine(storageType == QCARUnity.StorageType.STORAGE_APP ? Application.persistentDataPath
                : System.IO.Path.Combine(Application.dataPath, "StreamingAssets"), path);
        if (!File.Exists(full) || !File.Exists(System.IO.Path.ChangeExtension(full, ".dat"))) return false;
        List<ImageTarget> loaded = new List<ImageTarget>();
        try
        {
            foreach (XElement e in XDocument.Load(full).Descendants().Where(x => x.Name.LocalName == "ImageTarget"))
            {
                string name = (string)e.Attribute("name");
                if (string.IsNullOrEmpty(name)) return false;
                string[] size = ((string)e.Attribute("size") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                float width;
                if (size.Length == 0 || !float.TryParse(size[0], NumberStyles.Float, CultureInfo.InvariantCulture, out width)) width = 0;
                loaded.Add(new ImageTarget(name, width, this));
            }
        }
        catch (Exception) { return false; }
        Targets.AddRange(loaded);
        mPath = path;
        return true;
    }

    public bool Contains(Trackable trackable) { return trackable is ImageTarget && Targets.Contains((ImageTarget)trackable); }

    public TrackableBehaviour CreateTrackable(TrackableSource source, GameObject gameObject)
    {
        if (source == null || Active) return null;
        ImageTarget t = new ImageTarget(source.Name, source.Width, this);
        Targets.Add(t);
        // Built from the current camera frame: the camera sees this target.
        TrackerManager.Instance.SeenTargets.Add(source.Name);
        return AddBehaviour(t, gameObject ?? new GameObject(source.Name));
    }

    public bool Destroy(Trackable trackable, bool destroyGameObject)
    {
        ImageTarget t = trackable as ImageTarget;
        if (Active || t == null || !Targets.Remove(t)) return false;
        t.Owner = null;
        TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(t, destroyGameObject);
        return true;
    }

    public bool DestroyAllTrackables(bool destroyGameObject)
    {
        if (Active) return false;
        foreach (ImageTarget t in Targets.ToArray()) Destroy(t, destroyGameObject);
        return true;
    }

    internal static TrackableBehaviour AddBehaviour(ImageTarget t, GameObject go)
    {
        ImageTargetBehaviour tb = go.AddComponent<ImageTargetBehaviour>();
        tb.Target = t;
        if (t.Width > 0) go.transform.localScale = new Vector3(t.Width, t.Width, t.Width);
        TrackerManager.Instance.GetStateManager().Add(tb);
        return tb;
    }
}
