/*
 * Holds an inspector-assigned array of sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LitJson;


public class PetAssets:MonoBehaviour
{
	public  Sprite[] icon;	
}
