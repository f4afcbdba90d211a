/*
 * Component with empty Start and Update, adding no behavior of its own.
 */
using UnityEngine;

public class StealAniFinished : MonoBehaviour 
{
    void Start () {
	
	}
	
	void Update () {
	
	}
}
