/*
 * Turns this object to a random heading about its local y axis.
 */
using UnityEngine;

public class IslandWaveEffect : MonoBehaviour {

	public void changeDirection(){
		Vector3 a = transform.localEulerAngles;
		a.y = Random.Range(0F,360F);
		transform.localEulerAngles = a;
	}
}
