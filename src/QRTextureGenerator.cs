using UnityEngine;

public class QRTextureGenerator : MonoBehaviour {
	public Texture2D tex;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// tex must be a readable 256×256 texture so the pixel count matches.
	/// </summary>
	public void GenTexture(string text) {
		Color32[] pixels = QRHelper.Encode(text, 256, 256);
		tex.SetPixels32(pixels);
		tex.Apply();
	}
}
