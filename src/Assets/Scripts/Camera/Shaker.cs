/*
 * Jitters the object in X and Y by up to amplitude around the local position saved at Shake. A
 * repeated Shake or Stop is ignored, so the saved position is never overwritten mid-shake.
 */
using UnityEngine;

/// <summary>
/// 震动：Shake 后每帧在原位置附近随机偏移，Stop 后回到原位置
/// </summary>
public class Shaker : MonoBehaviour
{
	public float amplitude = 0.1f;

	bool mShaking;
	Vector3 mPosition;

	public void Shake()
	{
		if (mShaking)
			return;
		mShaking = true;
		mPosition = transform.localPosition;
	}

	public void Stop()
	{
		if (!mShaking)
			return;
		mShaking = false;
		transform.localPosition = mPosition;
	}

	void LateUpdate()
	{
		if (mShaking)
			transform.localPosition = mPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * amplitude;
	}
}
