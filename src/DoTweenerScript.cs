using UnityEngine;

public class DoTweenerScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Plays only the tweeners in tween group 1; others on the object stay untouched.
	/// </summary>
	public void Play()
	{
		UITweener[] UITs = gameObject.GetComponents<UITweener>();
		foreach(UITweener UIT in UITs)
		{
			if(UIT.tweenGroup == 1)
			{
				UIT.enabled= true;
		    	UIT.Play(true);
			}
		}
	}
	
	public void PlayBack()
	{
	}
}
