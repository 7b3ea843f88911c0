// Stand-in for NGUI: UIPopupList, Localization, EventDelegate, NGUITools, UICamera (only what src/ calls).
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();
	public Callback callback;

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var d = new EventDelegate { callback = callback };
		list.Add(d);
		return d;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (var d in list.ToArray()) d.callback?.Invoke();
	}
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string mValue;

	// Setting a new value calls onChange with `current` pointing at this list.
	public string value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			var prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}

public class Localization : MonoBehaviour
{
	static Localization mInstance;
	public TextAsset[] languages;
	string mLanguage;

	public static Localization instance
	{
		get
		{
			if (mInstance == null) mInstance = (Localization)FindObjectOfType(typeof(Localization));
			return mInstance;
		}
	}

	// The selected language's name; before any choice, the first language's.
	public string currentLanguage
	{
		get { return mLanguage ?? (languages != null && languages.Length > 0 && languages[0] != null ? languages[0].name : null); }
		set { mLanguage = value; Debug.Log("[NGUI] Localization language: " + value); }
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }
}

public class UICamera : MonoBehaviour
{
	// True while a text input has the focus (never on the host unless it sets it).
	public static bool inputHasFocus;
}
