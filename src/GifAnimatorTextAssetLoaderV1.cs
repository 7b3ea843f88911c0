/*
 * Loads a GIF from a text asset's bytes into a zneGifAnimation on the same object at startup. On
 * destroy it clears the textures held by the frames, then asks Unity to unload unused assets.
 */
using UnityEngine;
using System.IO;

public class GifAnimatorTextAssetLoaderV1 : MonoBehaviour {

	public TextAsset gifAsset;
	
	private zneGifAnimation zneGif;
	
	// Use this for initialization
	void Start () {
		zneGif = GetComponent<zneGifAnimation>();
		if(zneGif == null) {
			Debug.LogError ("Cannot find zneGifAnimation component");
			return;
		}

		// Any exception from reading or decoding is logged, and startup ends early.
		try {
			var gifStream = new MemoryStream(gifAsset.bytes);
			zneGif.LoadGifClipByStream(gifStream);
		}
		catch (System.Exception e) {
			Debug.LogError( e.ToString() );
			return;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnDestroy() {
		if(zneGif != null) {
			for(var i = 0; i < zneGif.Clip._frames.Length; ++i) {
				if(zneGif.Clip ._frames[i]._texture == null) continue;
				// Force recycle this texture
				zneGif.Clip._frames[i]._texture = null;
			}
		}
		// This runs even when no zneGifAnimation was found.
		Resources.UnloadUnusedAssets();
	}
}
