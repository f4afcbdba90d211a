// Stands in for the Spine runtime's SkeletonData and Animation: every animation asked for exists and lasts one second.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		readonly Dictionary<string, Animation> mAnimations = new Dictionary<string, Animation>();

		public Animation FindAnimation(string animationName)
		{
			string key = animationName ?? string.Empty;
			Animation a;
			if (!mAnimations.TryGetValue(key, out a)) mAnimations[key] = a = new Animation();
			return a;
		}
	}

	public class Animation
	{
		public float Duration { get { return 1f; } }
	}
}
