/*
 * On click, sets the target object active or inactive according to state; nothing happens when no
 * target is assigned.
 */
using UnityEngine;

/// <summary>
/// Activates or deactivates the target object when clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// Target object on which to set the active state.
	/// </summary>

	public GameObject target;

	/// <summary>
	/// Whether the object will be activated or deactivated.
	/// </summary>

	public bool state = true;

	void OnClick ()
	{
		if (target != null)
		{
			NGUITools.SetActive(target, state);
		}
	}
}
