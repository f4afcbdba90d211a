/*
 * Holds an inspector-assigned array of sprites.
 */
using UnityEngine;
using UnityEngine.Events;
using LitJson;



public class SpriteAssets:MonoBehaviour
{

	public Sprite[] sprites;
	
}
