/*
 * Fills an NGUI popup list with the names of the languages Localization knows, selects the current
 * one, and switches Localization's language whenever the popup's selection changes.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to a popup list will make it possible to modify Localization's language selection at run-time.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();

		if (Localization.instance != null && Localization.instance.languages != null &&
			Localization.instance.languages.Length > 0)
		{
			// Items are replaced only when at least one language exists; null entries are skipped.
			mList.items.Clear();
			int i = 0, imax = Localization.instance.languages.Length;

			for (; i < imax; ++i)
			{
				TextAsset ta = Localization.instance.languages[i];
				if (ta != null) mList.items.Add(ta.name);
			}

			mList.value = Localization.instance.currentLanguage;
		}
		// Registered outside the check, so the handler is attached even when the list was left as
		// authored.
		EventDelegate.Add(mList.onChange, OnChange);
	}

	void OnChange ()
	{
		if (Localization.instance != null)
			Localization.instance.currentLanguage = UIPopupList.current.value;
	}
}
