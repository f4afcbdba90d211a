/*
 * Turns bigMap, islands and lockIslands together about their local X axis through the private
 * rotation setter, skipping the write when the angle has not changed.
 */
using UnityEngine;

/// <summary>
/// 地图物体的function。
/// </summary>
[ExecuteInEditMode]
public class MapEditor : MonoBehaviour {
	public Transform bigMap;
	public Transform islands;
	public Transform lockIslands;

	[Range (1,100)]
	public float mapIndex = 8;
	float mRotation;

	float startEulerAngles = 4.4f;
	float perEulerAngles = 9.6154f;

	void Update () {
	}

	float rotation {
		get {
			return mRotation;
		}
		set {
			if (mRotation == value) {
				return;
			}
			mRotation = value;
			bigMap.localEulerAngles = mRotation*Vector3.right;
			islands.localEulerAngles = mRotation*Vector3.right;
			lockIslands.localEulerAngles = mRotation*Vector3.right;
		}
	}
}
