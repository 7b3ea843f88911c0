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
		UITweener[] tweeners = gameObject.GetComponents<UITweener>();
		foreach(UITweener tweener in tweeners)
		{
			if(tweener.tweenGroup == 1)
			{
				tweener.enabled= true;
		    	tweener.Play(true);
			}
		}
	}
	
	public void PlayBack()
	{
	}
}
