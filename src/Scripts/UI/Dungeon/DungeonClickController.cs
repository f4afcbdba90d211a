/*
 * Forwards pointer presses and releases on this object to the attack controller, so holding
 * charges the dial and releasing fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DungeonClickController : MonoBehaviour , IPointerDownHandler , IPointerUpHandler
{

	public DungeonAttackController controller;


	public void OnPointerDown(PointerEventData eventData){
		controller.Handle ();
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		controller.PointUp ();
	}

}
