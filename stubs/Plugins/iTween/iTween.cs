// Stand-in for iTween: MoveTo / RotateTo move a GameObject to "position" / "rotation" (Euler angles) over
// "time" seconds of game time after "delay", eased by "easeType".
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutExpo, easeInOutExpo }

	string kind;
	Vector3 start, target;
	float time = 1f, delay, elapsed;
	EaseType ease = EaseType.easeOutExpo;

	/// <summary>
	/// Only a Vector3 "position" is read; real iTween also accepts a Transform there, plus keys
	/// such as x, y, z, islocal and oncomplete, which this stub ignores.
	/// </summary>
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", (Vector3)args["position"], args); }

	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotate", (Vector3)args["rotation"], args); }

	static void Launch(GameObject go, string kind, Vector3 to, Hashtable args)
	{
		// A new tween of the same kind replaces the running one.
		foreach (var old in go.GetComponents<iTween>()) if (old.kind == kind) { old.kind = null; Destroy(old); }
		var t = go.AddComponent<iTween>();
		t.kind = kind;
		t.target = to;
		if (args.Contains("time")) t.time = System.Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) t.delay = System.Convert.ToSingle(args["delay"]);
		if (args.Contains("easeType")) t.ease = (EaseType)args["easeType"];
		t.start = kind == "move" ? go.transform.position : go.transform.eulerAngles;
		if (kind == "rotate")   // turn the shortest way
			t.target = new Vector3(Near(t.start.x, to.x), Near(t.start.y, to.y), Near(t.start.z, to.z));
	}

	static float Near(float from, float to)
	{
		float d = (to - from) % 360f;
		if (d > 180f) d -= 360f; else if (d < -180f) d += 360f;
		return from + d;
	}

	protected void Update()
	{
		if (kind == null) return;
		if (delay > 0f) { delay -= Time.deltaTime; return; }
		elapsed += Time.deltaTime;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Vector3 v = Vector3.Lerp(start, target, Ease(p));
		if (kind == "move") transform.position = v; else transform.eulerAngles = v;
		if (p >= 1f) { kind = null; Destroy(this); }
	}

	float Ease(float p)
	{
		if (p <= 0f || p >= 1f) return p;
		switch (ease)
		{
			case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * p);
			case EaseType.easeInOutExpo:
				return p < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * p - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * p + 10f);
			default: return p;
		}
	}
}
