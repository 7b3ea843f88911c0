using UnityEngine;

public class AbstractRemoteTextureBehaviour : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// The base version only logs a marker line; subclasses override it.
	/// </summary>
	public virtual void LoadRemoteTexture(Material mat, string textureName, string imageId){
		Debug.Log("##############################");
	}
}
