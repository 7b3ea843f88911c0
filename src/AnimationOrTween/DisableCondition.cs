using System;

namespace AnimationOrTween
{
	/// <summary>
	/// Object will be disabled when a non-looping animation or Tween has finished.
	/// </summary>

	public enum DisableCondition
	{
		DoNotDisable = 0,
		DisableAfterForward = 1,
		/// <summary>
		/// Matches Direction.Reverse's value of -1, so the two enums line up numerically.
		/// </summary>
		DisableAfterReverse = -1,
	}
}
