/*
 * Payload classes derived from System.EventArgs that carry state from an event raiser to its
 * handlers: a data set id alone, or an image target GameObject with its data set id, marker name
 * and optionally a video GameObject.
 */
using UnityEngine;
namespace QCARExt
{
    public class DataSetLoadedEventArgs : System.EventArgs
    {
        /// <summary>
        /// A public, writable field, so any handler can change the value later handlers see.
        /// </summary>
        public string Id;
        public DataSetLoadedEventArgs(string id)
        {
            Id = id;
        }
    }

    public class ImageTargetReadyEventArgs : System.EventArgs
    {
        public GameObject ImageTargetGo;
        public string DataSetId;
        public string MarkerName;
        public ImageTargetReadyEventArgs(GameObject target, string dataSetId, string markerName)
        {
            ImageTargetGo = target;
            DataSetId = dataSetId;
            MarkerName = markerName;
        }
    }

    public class ImageTargetWithVideoReadyEventArgs : System.EventArgs
    {
        public GameObject ImageTargetGo;
        public string DataSetId;
        public string MarkerName;
        public GameObject VideoGo;
        /// <summary>
        /// Arguments are stored unchanged and without null checks.
        /// </summary>
        public ImageTargetWithVideoReadyEventArgs(GameObject target, string dataSetId, string markerName, GameObject video)
        {
            ImageTargetGo = target;
            DataSetId = dataSetId;
            MarkerName = markerName;
            VideoGo = video;
        }
    }

    /// <summary>
    /// Carries only the target GameObject, with no data set id or marker name.
    /// </summary>
    public class ImageTargetWithModelReadyEventArgs : System.EventArgs
    {
        public GameObject ImageTargetGo;

        public ImageTargetWithModelReadyEventArgs(GameObject target)
        {
            ImageTargetGo = target;
        }
    }
}
