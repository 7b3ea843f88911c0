/*
 * Uploads a prebuilt encrypted bundle for one selected asset to a content server as a multipart
 * form. The three static entry points differ only in the platform suffix added to the file name.
 * Each runs OnUpload as a coroutine on a scene component that is found or created on first use.
 * OnUpload reads the bundle file from StreamingAssets and adds only the metadata fields whose
 * values differ from their "unset" sentinels. It then attaches the bytes and logs the server's
 * reply or error.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace EvlaVik
{
	public class BundleUploader : MonoBehaviour {

		/// <summary>
		/// Same extension that AsyncLoadEasyARBundle routes to decryption.
		/// </summary>
		private const string Crypto_Bundle_Extension = ".easyarbundle";
		private static BundleUploader m_Instance = null;
		public static BundleUploader Instance 
		{
			get
			{
				if (m_Instance == null)
				{        
					m_Instance = FindObjectOfType(typeof(BundleUploader)) as BundleUploader;
					if (m_Instance != null)
					{
						return m_Instance;
					}
					else
					{
						GameObject go = new GameObject("Uploader");
						m_Instance = go.AddComponent(typeof(BundleUploader)) as BundleUploader;
						return m_Instance;                
					}
				}
				return m_Instance;
			}
			
		}

		public static void UpdateBundleStandalone(Object[] SelectedAssets, int id, int groupID, string generationVersion, int priority, string appID, string resType, string location, string reqMinAppVer, string packageID)
		{   
			// An empty suffix selects the file with no platform tag, e.g. Car.easyarbundle; the
			// iOS and Android entry points look for CarForIOS.easyarbundle and
			// CarForAndroid.easyarbundle.
			Instance.StartCoroutine(Instance.OnUpload(SelectedAssets, id, groupID, generationVersion, priority, appID, resType, location, reqMinAppVer, packageID, string.Empty));
		}

		public static void UpdateBundleIOS(Object[] SelectedAssets, int id, int groupID, string generationVersion, int priority, string appID, string resType, string location, string reqMinAppVer, string packageID)
		{   
			Instance.StartCoroutine(Instance.OnUpload(SelectedAssets, id, groupID, generationVersion, priority, appID, resType, location, reqMinAppVer, packageID, "ForIOS"));
		}

		public static void UpdateBundleAndroid(Object[] SelectedAssets, int id, int groupID, string generationVersion, int priority, string appID, string resType, string location, string reqMinAppVer, string packageID)
		{   
			Instance.StartCoroutine(Instance.OnUpload(SelectedAssets, id, groupID, generationVersion, priority, appID, resType, location, reqMinAppVer, packageID, "ForAndroid"));
		}

		private IEnumerator OnUpload(Object[] SelectedAssets, int id, int groupID, string generationVersion, int priority, string appID, string resType, string location, string reqMinAppVer, string packageID, string platform)
		{
			// Exactly one asset is accepted; its name with any ".prefab" removed names both the
			// folder and the file, e.g. Car → StreamingAssets/Car/CarForIOS.easyarbundle.
			if(SelectedAssets.Length == 1)
			{
				string objName = SelectedAssets[0].name.Replace(".prefab", string.Empty);
				
				// When the file is missing the coroutine ends without logging anything.
				if(File.Exists(Application.dataPath + "/StreamingAssets/" + objName + "/" + objName + platform + Crypto_Bundle_Extension))
				{                   
					Debug.Log("Upload file : " + Application.dataPath + "/StreamingAssets/" + objName + "/" + objName + platform + Crypto_Bundle_Extension);
					FileStream fs = new FileStream(Application.dataPath + "/StreamingAssets/" + objName + "/" + objName + platform + Crypto_Bundle_Extension, FileMode.Open);
					BinaryReader br = new BinaryReader(fs);
					byte[] data = br.ReadBytes((int)fs.Length);
					br.Close();
					fs.Close();

					WWWForm form = new WWWForm();
					// Zero, the string "None" and null or empty strings mean "not set": such
					// fields are left out of the form rather than sent blank.
					if(id != 0)
					{                        
						form.AddField("Model3dInfo[id]", id.ToString());
					}
					if(groupID != 0)
					{
						form.AddField("Model3dInfo[groupId]", groupID.ToString());
					}
					if(generationVersion != "None")
					{
						form.AddField("Model3dInfo[genVer]", generationVersion.ToString());
					}
					if(priority != 0)
					{
						form.AddField("Model3dInfo[priority]", priority.ToString());
					}
					if(!string.IsNullOrEmpty(appID))
					{
						form.AddField("Model3dInfo[appId]", appID);
					}
					if(resType != "None")
					{
						form.AddField("Model3dInfo[resName]", resType.ToString());
					}
					if(location != "None")
					{
						form.AddField("Model3dInfo[location]", location.ToString());
					}
					if(reqMinAppVer != "None")
					{
						// Turns a value such as ver1_2_0 into 1.2.0 before sending.
						form.AddField("Model3dInfo[reqMinAppVer]", reqMinAppVer.ToString().Replace("_", ".").Replace("ver", string.Empty));
					}
					if(!string.IsNullOrEmpty(packageID))
					{
						form.AddField("Model3dInfo[packageId]", packageID);
					}

					// The same field name is added first as an empty text field and then as the
					// file part carrying the bundle bytes, whose file name is the object name plus
					// the extension.
					form.AddField("Model3dInfo[model3d]", string.Empty);
					form.AddBinaryData("Model3dInfo[model3d]", data, objName + Crypto_Bundle_Extension, null);

					WWW www = new WWW("http://model3d.contentserver.example/index.php?r=Model3dResAPI/UpdateModel3dInfo", form);
					yield return www;
					if (www.error == null)
					{
						Debug.Log("Upload result :\n" + www.text);
					} 
					else 
					{
						Debug.LogError(www.error);
					}
					www.Dispose();
				}                
			}
			else if(SelectedAssets.Length > 1)
			{
				Debug.LogError("Multi bundles had been selected !");
			}
			else
			{
				Debug.LogError("No one has been selected !");
			}
			yield return 0;
		}
	}
}
