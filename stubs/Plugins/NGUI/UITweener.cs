// Stand-in for NGUI's tweens: UITweener (base) and TweenAlpha; they advance with game time while enabled.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public int tweenGroup = 0;
	public float duration = 1f;

	float factor;          // 0 = start (from), 1 = end (to)
	int direction = 1;     // 1 forward, -1 reverse
	bool restart = true;   // the next Play starts from the beginning of its direction

	// Plays forward (towards "to") or in reverse (towards "from"), from where the tween stands or, after Reset, from its start.
	public void Play(bool forward)
	{
		direction = forward ? 1 : -1;
		if (restart) factor = forward ? 0f : 1f;
		restart = false;
		enabled = true;
		Sample(factor);
	}

	// Puts the tween back at its start ("from").
	public void Reset()
	{
		factor = 0f;
		restart = true;
		Sample(factor);
	}

	protected void Update()
	{
		if (restart) { restart = false; factor = direction > 0 ? 0f : 1f; }
		factor = Mathf.Clamp01(factor + direction * (duration > 0f ? Time.deltaTime / duration : 1f));
		Sample(factor);
		if (direction > 0 ? factor >= 1f : factor <= 0f) enabled = false;
	}

	void Sample(float f) { OnUpdate(f); }

	protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value { get; set; } = 1f;

	protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }
}
