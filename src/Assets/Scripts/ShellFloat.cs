/*
 * Bobs an object up and down and rocks it about its local Z axis every frame, reversing direction
 * once a value passes its configured bound. Position works on a cached vector that is written back
 * every frame. Rotation goes through curRotationZ, whose setter writes the Euler angles only when
 * the value changes. Steps are per frame and are not scaled by time.
 */
using UnityEngine;

public class ShellFloat : MonoBehaviour {
	[SerializeField]private float minLevel, maxLevel,LevelRate;
	[SerializeField]private float minRotation, maxRotation, RotationRate;
	Vector3 curLevel;
	Vector3 curRotation;
	float mCurRotation;
	bool isUp = true;
	bool isLeft = true;

	void Awake(){
		curLevel = transform.localPosition;
		curRotation = transform.localEulerAngles;
		// mCurRotation is still zero here, so the object starts with its local Z rotation reset to
		// 0.
		transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y,mCurRotation);
	}

	public bool needPosition;
	public bool needRotate;
	void Update(){
		if(needPosition){
			// The direction flips only after the level has passed a bound, so it can end up one
			// LevelRate step beyond minLevel or maxLevel.
			if(curLevel.y > maxLevel && isUp == true){
				isUp = false;
			}

			if(curLevel.y < minLevel && isUp == false){
				isUp = true; 
			}

			if(isUp){
				curLevel = curLevel + LevelRate * Vector3.up;
				transform.localPosition = curLevel;
			}else{
				curLevel = curLevel - LevelRate * Vector3.up;
				transform.localPosition = curLevel;
			}			
		}

		if(needRotate){
			// The same bound test as the position branch, applied through the property so that
			// each step updates the transform.
			if(curRotationZ > maxRotation && isLeft == true){
				isLeft = false;
			}
			
			if(curRotationZ < minRotation && isLeft == false){
				isLeft = true; 
			}
			
			if(isLeft){
				curRotationZ += RotationRate;
			}else{
				curRotationZ -= RotationRate;
			}
		}
	}

	public float curRotationZ{
		get{ return mCurRotation; }
		set{ 
			if(mCurRotation == value) return;
			mCurRotation = value;
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, mCurRotation);
		}
	}
}
