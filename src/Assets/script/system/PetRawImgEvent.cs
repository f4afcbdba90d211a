/*
 * Turns pointer down, drag and up on the pet image into PetRawImg events tagged with the parent
 * UIPetDetail's id. PetShow instances filter these by id to rotate the model or play its click
 * motion.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PetRawImgEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    UIPetDetail detail;
    private void Awake()
    {
        detail = GetComponentInParent<UIPetDetail>();
    }


    public void OnDrag(PointerEventData eventData)
    {
        // Horizontal drag is scaled by 0.7 before it becomes degrees of rotation.
        EventCenter.Invoke("PetRawImg", Utils.Hash("id", detail.id, "rotate", eventData.delta.x * 0.7f));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        EventCenter.Invoke("PetRawImg", Utils.Hash("id", detail.id, "pointerDown", true));
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        EventCenter.Invoke("PetRawImg", Utils.Hash("id", detail.id, "pointerUp", true));
    }
}
