// Stands in for spine-unity (Spine.Unity.SkeletonGraphic, SkeletonDataAsset): a plain UI renderer that draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string startingAnimation;
		public bool startingLoop;
		public float timeScale = 1f;
		SkeletonData mSkeletonData;

		public SkeletonData SkeletonData { get { return mSkeletonData ?? (mSkeletonData = new SkeletonData()); } }

		public void Initialize(bool overwrite) { }
	}

	public class SkeletonDataAsset : ScriptableObject { }
}
