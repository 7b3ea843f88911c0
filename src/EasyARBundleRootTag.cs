using UnityEngine;

/// <summary>
/// An empty component with no fields or logic.
/// </summary>
public class EasyARBundleRootTag : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
