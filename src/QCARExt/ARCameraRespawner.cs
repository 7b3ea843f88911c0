using UnityEngine;
using System.Collections;

namespace QCARExt
{
    // This own respawner that will respawn ARCamera and destroy it.
	public class ARCameraRespawner : MonoBehaviour
	{
		// ARCameraPrefb for respawn
		public GameObject ARCameraPrefab;
		
		void Start ()
		{
			
		}
		
		
		// Update is called once per frame
		void Update () {

		}

		/// <summary>
		/// Stops the image target builder, then waits one frame before removing user-defined
		/// targets, datasets and the camera.
		/// </summary>
		private IEnumerator CleanUp()
		{
            UserDefinedImageTargetBuilder.Instance.Stop();
            yield return 0;
            ARSceneManager.Instance.DestroyAllUserDefinedImageTarget();
            ARSceneManager.Instance.DestroyUserDefinedDataSet();
            // Datasets are unloaded while the camera still exists; it is destroyed only
            // afterwards.
            ARSceneManager.Instance.UnloadAllDataSets();

			// Destroy ARCamera
			GameObject arCamera = GameObject.Find("ARCamera");
            // A missing camera is allowed; cleanup goes on to the background camera.
            if (arCamera)
            {

                arCamera.GetComponent<QCARBehaviour>().enabled = false; 
                // Destroyed immediately so a respawn in the same frame does not find the old
                // "ARCamera".
                DestroyImmediate(arCamera);
            }

			SetBGCameraLayerBehaviour bgCamera = FindObjectOfType<SetBGCameraLayerBehaviour>();
            if (bgCamera)
            {

                DestroyImmediate(bgCamera.gameObject);
            }

            yield return 0;
		}
		
		// public method to destroy ARCmea
		public void DestroyARCamera ()
		{
			StartCoroutine(CleanUp());
		}

        // public method to respawn ARCamera
        public void RespawnARCamera()
        {
            // Check to verify that we don't respawn the camera when it exists.
            GameObject arCamera = GameObject.Find("ARCamera");
            // Only one camera may exist, and the name lookup is what enforces it.
            if (arCamera) return;

            arCamera = Instantiate(ARCameraPrefab) as GameObject;
            arCamera.name = "ARCamera";
        }
    }
}
