using UnityEngine;

public class UserDeviceInfo : MonoBehaviour {

    private static UserDeviceInfo instance;

    /// <summary>
    /// Lazily creates a host GameObject on first access; nothing keeps it across scene loads.
    /// </summary>
    public static UserDeviceInfo Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("UserDeviceInfo");
                instance = go.AddComponent<UserDeviceInfo>();
            }
            return instance;
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
