using System;
using System.Collections;
using UnityEngine;
using Vuforia;

namespace QCARExt
{
    /// <summary>
    /// Shows a downloaded 3D model on the image target it sits on. The model loads when the marker
    /// is found. When the marker is lost, the model is either hidden and unloaded, or kept on
    /// screen while the AR camera moves to a fixed view.
    /// </summary>
    public class TrackableEventHandler3DModel : MonoBehaviour, ITrackableEventHandler
    {
        // Event to define when the model appears in the scene
        public event EventCallback OnModelAddedIntoScene;
        public delegate void EventCallback(GameObject sender);

        private TrackableBehaviour mTrackableBehaviour;
        private bool mHasBeenFound;
        private bool mLostTracking;
        private float mSecondsSinceLost;
        private bool IsInLoading;
        private GameObject mModel;
        public ARTargetConfig3DModel ModelConfig;

        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        void Update()
        {
            // If tracking has been lost for more than 5 seconds and the model
            // is not kept on display, unload it
            if (mHasBeenFound)
            {
                if (mLostTracking)
                {
                    // The unload runs only once per loss because mHasBeenFound is reset until the
                    // next find; the target still counts as lost. The model loads again on the next
                    // OnTrackingFound, since mModel is then null.
                    if (mSecondsSinceLost > 5 && !ModelConfig.TargetLostDisplay)
                    {
                        UnloadModel();
                        // Reset flag
                        mHasBeenFound = false;
                    }

                    // Keep track of how long tracking has been lost
                    mSecondsSinceLost += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// The name is spelled OnDestory, so Unity never calls it as a message. The OnDestroy below
        /// only unregisters the handler.
        /// </summary>
        void OnDestory()
        {
            UnloadModel();
        }

        /// <summary>
        /// The activated state is cleared at once. The renderers, colliders and lights are hidden
        /// two frames later, unless the target has been found again by then.
        /// </summary>
        IEnumerator DeactivateARContent()
        {
            ARSceneManager.Instance.ImageTargetWithARContentActivated = null;
            if (GetComponent<TrackableStatusHelperBehaviour>() != null)
            {
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentActivated = false;
            }

            yield return 0;
            yield return 0;
            if (IsInTracking())
                yield break;

            // Disable rendering:
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
            Collider[] colliderComponents = GetComponentsInChildren<Collider>();
            Light[] lightComponents = GetComponentsInChildren<Light>();

            foreach (Renderer component in rendererComponents)
            {
                component.enabled = false;
            }
            foreach (Collider component in colliderComponents)
            {
                component.enabled = false;
            }
            foreach (Light component in lightComponents)
            {
                component.enabled = false;
            }
        }

        IEnumerator ActivateARContent()
        {
            // Enable rendering:
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>();
            Collider[] colliderComponents = GetComponentsInChildren<Collider>();
            Light[] lightComponents = GetComponentsInChildren<Light>();

            foreach (Renderer component in rendererComponents)
            {
                component.enabled = true;
            }
            foreach (Collider component in colliderComponents)
            {
                component.enabled = true;
            }
            foreach (Light component in lightComponents)
            {
                component.enabled = true;
            }

            // The scene manager is told first. The helper flag is raised only after two frames, so
            // OnARContentActivated fires after the content is visible, unless the target is lost by then.
            ARSceneManager.Instance.ImageTargetWithARContentActivated = gameObject;

            yield return 0;
            yield return 0;
            if (IsInTracking() && GetComponent<TrackableStatusHelperBehaviour>() != null)
            {
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentActivated = true;
            }

            yield return 0;
        }

        // Load Models
        private void OnAssetBundleReady(AssetBundleCache assetBundleCache)
        {
            // A null bundle or a bundle with no root prefab leaves mModel unchanged, and so does a
            // second load's answer once a model is in place. It still clears IsInLoading, so the
            // next found event retries the load.
            if (assetBundleCache != null && assetBundleCache.RootPrefab != null && mModel == null)
            {
                GameObject prefabModel = assetBundleCache.RootPrefab;
                GameObject instanceModel = null;

                try
                {
                    instanceModel = Instantiate(prefabModel) as GameObject;
                    instanceModel.transform.parent = gameObject.transform;
                    instanceModel.transform.localScale = ModelConfig.Scale;
                    instanceModel.transform.localPosition = ModelConfig.Position;
                    instanceModel.transform.localRotation = Quaternion.Euler(ModelConfig.Rotation);
                    // User-defined targets get a quarter-size model turned -90 degrees about the
                    // world Y axis through the origin. For example, Scale (4,4,4) becomes (1,1,1).
                    if (gameObject.GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined)
                    {
                        Vector3 localScale = instanceModel.transform.localScale;
                        instanceModel.transform.localScale = new Vector3(localScale.x * 0.25f, localScale.y * 0.25f, localScale.z * 0.25f);
                        instanceModel.transform.RotateAround(Vector3.zero, Vector3.up, -90f);
                    }
                    instanceModel.SetActive(true);
                    GetComponent<TrackableStatusHelperBehaviour>().IsARContentLoaded = true;
                }
                catch (Exception e)
                {
                    if (Config.EnableDebugError()) Debug.LogError("Instantiate model failed: " + e.ToString());
                }

                // The marker may have been lost while the bundle loaded asynchronously. In that
                // case the new instance is hidden right away.
                if (!IsInTracking())
                {
                    StartCoroutine(DeactivateARContent());
                }
                // A partly set-up instance is still kept when an exception is thrown after
                // Instantiate, so UnloadModel can destroy it later.
                mModel = instanceModel;
            }

            IsInLoading = false;
        }

        private void LoadModel()
        {
            string ext = ModelConfig.ModelInfo.Ext;
            string modelFileName = "file://" + LocalFileManager.Instance.ComposeModelFileFullPath(ModelConfig.ModelInfo.Id, ext);
            // This guard stops a second request while one is pending, because repeated found
            // events would otherwise start duplicate loads.
            if (!IsInLoading)
            {
                IsInLoading = true;
                AssetBundleCacheManager.Instance.GetRootPrefabOfAssetBundle(modelFileName, ext, OnAssetBundleReady);
            }
        }

        private void UnloadModel()
        {
            if (mModel != null)
            {
                DestroyObject(mModel);
                mModel = null;
                GetComponent<TrackableStatusHelperBehaviour>().IsARContentLoaded = false;
            }
            else
            {
                IsInLoading = false;
            }
        }

        // implementation of the ITrackableEventHandler function called when the
        // tracking state changes.
        public void OnTrackableStateChanged(
            TrackableBehaviour.Status previousStatus,
            TrackableBehaviour.Status newStatus)
        {
            // EXTENDED_TRACKED counts as found here, unlike the video handler, so the model stays
            // while Vuforia only extrapolates the pose.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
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

        private void OnTrackingFound()
        {
            if (mModel == null)
            {
                LoadModel();
            }

            // With TargetLostDisplay set, a re-found marker tweens the camera back instead of
            // re-enabling content, because the content was never hidden on loss. The first find
            // always activates.
            if (ModelConfig.TargetLostDisplay && mHasBeenFound)
            {
                QCARBehaviour qcarBehaviour = FindObjectOfType<QCARBehaviour>();
                if (qcarBehaviour != null)
                {
                    if (qcarBehaviour.GetComponent<ARCameraTweenBehaviour>() == null)
                    {
                        qcarBehaviour.gameObject.AddComponent<ARCameraTweenBehaviour>();
                    }
                    qcarBehaviour.GetComponent<ARCameraTweenBehaviour>().TweenToRealPosition();
                }
            }
            else
            {
                StartCoroutine(ActivateARContent());
            }
            mHasBeenFound = true;

            mLostTracking = false;
            if (Config.EnableDebugLog())
                Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }

        private void OnTrackingLost()
        {
            if (ModelConfig.TargetLostDisplay)
            {
                QCARBehaviour qcarBehaviour = FindObjectOfType<QCARBehaviour>();
                if (qcarBehaviour != null)
                {
                    if (qcarBehaviour.GetComponent<ARCameraTweenBehaviour>() == null)
                    {
                        qcarBehaviour.gameObject.AddComponent<ARCameraTweenBehaviour>();
                    }
                    // The camera is placed above the target at a height of twice the target's x
                    // scale, looking straight down at 90 degrees. A scale of 0.5 gives a height of
                    // 1.
                    Vector3 position = new Vector3(0, 2 * transform.localScale.x, 0);
                    Vector3 rotation = new Vector3(90, 0, 0);
                    qcarBehaviour.GetComponent<ARCameraTweenBehaviour>().TweenToFixPosition(position, rotation);
                }
            }
            else
            {
                StartCoroutine(DeactivateARContent());
            }

            mLostTracking = true;
            // The counter restarts on each loss, so Update's 5-second unload measures from the
            // most recent loss.
            mSecondsSinceLost = 0;

            if (Config.EnableDebugLog())
                Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        void OnDestroy()
        {
            if (mTrackableBehaviour != null)
            {
                mTrackableBehaviour.UnregisterTrackableEventHandler(this);
            }
        }

        // This should be called outside
        public void DismissARContent()
        {
            UnloadModel();
        }
    }
}
