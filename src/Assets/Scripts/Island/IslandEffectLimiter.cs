/*
 * Caps an object's world height at a shared static level, returning it to its starting local
 * offset whenever that offset keeps it at or below the level.
 */
using UnityEngine;

public class IslandEffectLimiter : MonoBehaviour
{
    public static float positionY;

    private Vector3 localPosition;

    private void Start()
    {
        localPosition = transform.localPosition;
    }

    private void LateUpdate()
    {
        // The world y is clamped when it is above the level, or when the local y has dropped below
        // its start; otherwise the starting local offset is restored.
        if (transform.position.y > positionY || (transform.position.y <= positionY && transform.localPosition.y < localPosition.y))
        {
            transform.position = new Vector3(transform.position.x, positionY, transform.position.z);
        }
        else
        {
            transform.localPosition = localPosition;
        }
    }
}
