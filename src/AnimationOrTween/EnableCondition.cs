using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Enabling will force the target object to be enabled first, and then trigger the tween.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// The default zero value leaves the target's enabled state untouched.
		/// </summary>
		DoNothing = 0,
		EnableThenPlay = 1,
	}
}
