using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the animation or tween will be played in.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Values are signed so a direction can multiply a step or speed; Toggle is zero.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
