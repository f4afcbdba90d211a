/*
 * Spins its object about local z by one degree per frame, so the speed follows the frame rate.
 */
using UnityEngine;

public class TestRotate : MonoBehaviour {

    void Start () {
	
	}

	void Update () {
        Vector3 angle = transform.localEulerAngles;
        angle.z++;
        transform.localEulerAngles = angle;
    }
}
