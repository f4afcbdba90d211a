// Stands in for the game's copy of Lean Touch (namespace Lean, with its SwipeDirection): no touches come.
using System;

namespace Lean
{
	public enum SwipeDirection { Left, Right, Down }

	public class LeanFinger
	{
		public SwipeDirection Direction { get; set; }
	}

	public static class LeanTouch
	{
		public static float PinchScale { get { return 1f; } }
		public static float TwistDegrees { get { return 0f; } }
		public static event Action<LeanFinger> OnFingerSwipe;
	}
}
