/*
 * Holds an inspector-assigned SpriteRenderer for other code to use.
 */
using UnityEngine;

public class RewardGain : MonoBehaviour {

	public SpriteRenderer SR;

	public RewardGain(){
	}
}
