/*
 * Fades the panel through its TweenAlpha. FadeOut plays the tween forward and FadeIn plays it
 * backward, each after a reset, while Reset resets the tween and disables it.
 */
using UnityEngine;

public class UIPanelFadeTween : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void FadeOut()
	{
		TweenAlpha ta = gameObject.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.Reset();
		ta.Play(true);

	}
	
	public void FadeIn()
	{
		TweenAlpha ta = gameObject.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.Reset();
		ta.Play(false);
	}
	
	public void Reset()
	{
		TweenAlpha ta = gameObject.GetComponent<TweenAlpha>();
		ta.Reset();
		ta.enabled = false;
	}
}
