// Stand-in for Vuforia (QCAR): trackables, their behaviours and the event-handler interface (not the tracker; only what src/ calls).
using System.Collections.Generic;
using UnityEngine;
using Vuforia;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }
}

public interface Trackable
{
    /// <summary>
    /// Only the name is given in this stub; Vuforia's Trackable also carries an integer ID.
    /// </summary>
    string Name { get; }
}

public class ImageTarget : Trackable
{
    internal DataSet Owner;
    internal bool ExtendedTracking;
    internal readonly float Width;
    internal ImageTarget(string name, float width, DataSet owner) { Name = name; Width = width; Owner = owner; }
    public string Name { get; private set; }
    /// <summary>
    /// Always reports success in this stub, whereas Vuforia's call returns false when extended
    /// tracking cannot start.
    /// </summary>
    public bool StartExtendedTracking() { ExtendedTracking = true; return true; }
}

public abstract class TrackableBehaviour : MonoBehaviour
{
    public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

    internal ImageTarget Target;
    private readonly List<ITrackableEventHandler> mHandlers = new List<ITrackableEventHandler>();
    private Status mStatus = Status.NOT_FOUND;

    public Trackable Trackable { get { return Target; } }
    public string TrackableName { get { return Target == null ? "" : Target.Name; } }
    public Status CurrentStatus { get { return mStatus; } }

    internal static bool IsFound(Status s) { return s != Status.NOT_FOUND; }

    // A handler registered while the target is found hears that at once, as with the real tracker.
    public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
    {
        if (mHandlers.Contains(handler)) return;
        mHandlers.Add(handler);
        if (IsFound(mStatus)) handler.OnTrackableStateChanged(mStatus, mStatus);
    }

    public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) { return mHandlers.Remove(handler); }

    internal void SetStatus(Status s)
    {
        if (s == mStatus) return;
        Status previous = mStatus;
        mStatus = s;
        foreach (ITrackableEventHandler h in mHandlers.ToArray())
        {
            Object o = h as Object;
            if (!ReferenceEquals(o, null) && o == null) continue; // destroyed handler
            h.OnTrackableStateChanged(previous, s);
        }
    }
}

public class ImageTargetBehaviour : TrackableBehaviour
{
    public ImageTarget ImageTarget { get { return Target; } }
}
