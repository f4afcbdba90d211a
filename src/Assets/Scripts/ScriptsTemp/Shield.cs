/*
 * Controls a shield effect: TransformScale places and sizes it to match a building's MiniShield,
 * PlayFlicker shows the flicker child for three seconds, and PlayBomb spawns a pooled bomb at the
 * shield turned by breakRotation, which is recomputed when breakPosition changes to a nonzero
 * point.
 */
using UnityEngine;
using System.Collections;

public class Shield : MonoBehaviour {

    [SerializeField] private GameObject flicker;
    [SerializeField] private GameObject electricEffct;

    private Vector3 originalBreakEulerAngles = Vector3.back;
	private Vector3 mBreakPosition = Vector3.zero;
    private Quaternion breakRotation = Quaternion.identity;

    private float mScale = 1.0f;

	void OnDisable () {
		
		// Clearing breakPosition lets the next hit position count as a change even if it equals
		// the last one.
		breakPosition = Vector3.zero;
	}

    /// <summary>
    /// Without a building, or without a MiniShield under it, falls back to the local origin and
    /// scale 1.
    /// </summary>
    public void TransformScale (GameObject building, Vector3 position) {

        if (building != null) {
            MiniShield miniShield = building.GetComponentInChildren<MiniShield>();
            if (miniShield != null) {
                transform.localPosition = position;
                scale = miniShield.scale;
                return;
            }
        }
        transform.localPosition = Vector3.zero;
        scale = 1f;
    }
	
	/// <summary>
	/// With autoActive the shield is turned on first and off again after the flicker; a coroutine
	/// needs an active object, hence the check.
	/// </summary>
	public void PlayFlicker (bool autoActive) {
		if (autoActive) {
			gameObject.SetActive (true);
		}
		if (gameObject.activeInHierarchy) {
			StartCoroutine (PlayFlickerInternal (autoActive));
		} else {
			Debug.LogError ("Shield is not active on play flicker.", null);
		}
	}
	
	IEnumerator PlayFlickerInternal (bool autoActive) {
		flicker.SetActive (false);
		flicker.SetActive (true);
		yield return new WaitForSeconds (2.5f);
		yield return new WaitForSeconds(0.5f);
		if (autoActive) {
			gameObject.SetActive(false);
		}
		flicker.SetActive (false);
	}
	public Vector3 breakPosition {
		get {
			return mBreakPosition;
		}
		set {
			if (mBreakPosition == value) {
				return;
			}
			mBreakPosition = value;
            if (mBreakPosition != Vector3.zero)
            {
                // Rotation taking Vector3.back onto the direction from the shield to the hit
                // point; a zero value keeps the previous rotation.
                breakRotation.SetFromToRotation(originalBreakEulerAngles, mBreakPosition - transform.localPosition);
            }
		}
	}

    public float scale {
        get {
            return mScale;
        }
        set {
            if (mScale == value) {
                return;
            }
            mScale = value;
            transform.localScale = Vector3.one * mScale;
        }
    }

    public void PlayBomb()
    {
        GameObject bomb = Global.assets.defendBombPool.Retrive();
        Global.assets.defendBombPool.RecycleOnDeactive(bomb);
        bomb.transform.localPosition = Vector3.zero;
        // Passing false keeps the zero local position and applies breakRotation in shield space;
        // detaching afterwards keeps that world pose.
        bomb.transform.SetParent(transform, false);
        bomb.transform.localRotation = breakRotation;
        bomb.transform.SetParent(null);
    }

    public void SetEffect(bool isEffect)
    {
        if (electricEffct != null)
            electricEffct.SetActive(isEffect);
    }
}
