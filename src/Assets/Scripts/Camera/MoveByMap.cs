/*
 * Replays recorded poses one per frame. Each MoveNext, called every frame while a coroutine yields
 * this object, sets the target's next stored position and rotation in world or local space. It
 * returns false once the positions are used up or the target is destroyed.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 按记录的位置和角度逐帧移动物体（如镜头沿跟随时记下的路径返回），可在协程中 yield 等待走完。
/// </summary>
public class MoveByMap : IEnumerator
{
	Transform mTarget;
	Vector3[] mPositions;
	Vector3[] mEulerAngles;
	int mIndex;
	bool mLocal;

	public MoveByMap(Transform target, Vector3[] positions, Vector3[] eulerAngles, bool local)
	{
		mTarget = target;
		mPositions = positions;
		mEulerAngles = eulerAngles;
		mLocal = local;
	}

	public object Current { get { return null; } }

	public bool MoveNext()
	{
		if (mTarget == null || mIndex >= mPositions.Length)
			return false;
		if (mLocal)
		{
			mTarget.localPosition = mPositions[mIndex];
			mTarget.localEulerAngles = mEulerAngles[mIndex];
		}
		else
		{
			mTarget.position = mPositions[mIndex];
			mTarget.eulerAngles = mEulerAngles[mIndex];
		}
		mIndex++;
		return true;
	}

	public void Reset() { mIndex = 0; }
}
