/*
 * At startup it loads the SelfDownloadRemoteTextureLoaderV1 prefab from Resources and instantiates
 * it as a child of this object. It then hands the loader this object's material, texture name and
 * Android image id.
 */
using UnityEngine;

public class RemoteTextureProxyV1 : MonoBehaviour {
	
	public Material Mat;
	public string TextureName;
	public string AndroidImageId;
	public string IOSImageId;

	// Use this for initialization
	void Start () {
		Object remoteTexturePrefab = Resources.Load("SelfDownloadRemoteTextureLoaderV1");
		GameObject remoteTextureBehaviourGO = Instantiate(remoteTexturePrefab) as GameObject;
		AbstractRemoteTextureBehaviour remoteTextureBehaviour = remoteTextureBehaviourGO.GetComponent<AbstractRemoteTextureBehaviour>();
		remoteTextureBehaviour.gameObject.transform.parent = this.gameObject.transform;
		remoteTextureBehaviour.LoadRemoteTexture(this.Mat, this.TextureName, this.AndroidImageId);
		// The loader is activated only after it has received its inputs.
		remoteTextureBehaviour.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
