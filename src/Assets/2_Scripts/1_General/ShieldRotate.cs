/*
 * Sends ShieldRotateFinished to this object and its ancestors when RotateFinished is called.
 */
using UnityEngine;

public class ShieldRotate : MonoBehaviour
{
    public void RotateFinished()
    {
        SendMessageUpwards("ShieldRotateFinished");
    }
}
