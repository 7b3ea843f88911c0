/*
 * Lets a keyboard key drive the button on this object by sending it the same OnPress and OnClick
 * messages a pointer would. Keys are ignored while a UI input has focus or when no key is set.
 */
using UnityEngine;

/// <summary>
/// Simple example script of how a button can be bound to activate on key-press.
/// </summary>

[AddComponentMenu("Game/UI/Button Key Binding")]
public class UIButtonKeyBinding : MonoBehaviour
{
	public KeyCode keyCode;

	void Update ()
	{
		if (UICamera.inputHasFocus) return;
		if (keyCode == KeyCode.None) return;

		if (Input.GetKeyDown(keyCode))
		{
			// Note that by sending a message directly, we skip all of the state checks.
			// This is a great way of avoiding this kind of logic on things like the ESC key.
			SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		}

		// OnClick follows OnPress(false) on key release, matching a full press-and-release.
		if (Input.GetKeyUp(keyCode))
		{
			SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
