/*
 * Holds one scale factor for other scripts to read.
 */
using UnityEngine;

public class MiniShield : MonoBehaviour {

	public float scale = 1.0F;
}
