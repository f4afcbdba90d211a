/*
 * Reports idle after three straight frames whose delta time stays under an adaptive busy
 * threshold, and survives scene loads. The threshold starts at 1.5 target frame times, which is
 * 0.025 s at 60. After more than 60 straight busy or idle frames (120 while loading), it rises or
 * falls by 0.01 s each frame, never below its start value.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class IdleWatcher : MonoBehaviour {
	public bool idle { get { return idleFrameCount >= 3; } }

	private float minBusyThreshold;
	[SerializeField]
	private float busyThreshold;
	[SerializeField]
	private int busyFrameCount;
	[SerializeField]
	private int idleFrameCount;

	private float frameStartTime;
	private int changeFrameCount { get { return Global.gameStatus == GameStatus.Loading ? 120 : 60; } }

	private void Start() {
		minBusyThreshold = 1.5f / Config.TargetFrameRate;
		busyThreshold = minBusyThreshold;
		DontDestroyOnLoad(gameObject);
		frameStartTime = Time.time;
	}

	private void Update() {
		frameStartTime = Time.time;

		if (Time.deltaTime > busyThreshold) {
			++busyFrameCount;
			idleFrameCount = 0;
			if (busyFrameCount > changeFrameCount) {
				busyThreshold += 0.01f;
			}
		}
		else {
			busyFrameCount = 0;
			++idleFrameCount;
			if (idleFrameCount > changeFrameCount) {
				busyThreshold = Mathf.Max(busyThreshold - 0.01f, minBusyThreshold);
			}
		}
	}

	private void FixedUpdate() {
		// 显示list时拖动卡顿
		if (Time.time - frameStartTime > busyThreshold)
			idleFrameCount = 0;
	}
}
