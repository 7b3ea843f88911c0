using UnityEngine;

public class EditorRemoteTextureBehaviour : AbstractRemoteTextureBehaviour {

	public Material Mat;
	public string TextureName;
	public string ImageId;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Does nothing, so the material keeps its current texture.
	/// </summary>
	public override void LoadRemoteTexture(Material mat, string textureName, string imageId){
	}
}
