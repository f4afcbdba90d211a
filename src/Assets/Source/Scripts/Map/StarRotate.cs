/*
 * Spins the object about local Z at 720 degrees per second.
 */
using UnityEngine;

public class StarRotate : MonoBehaviour
{
    void Update()
    {
        Vector3 r = transform.localEulerAngles;
        r.z += 720 * Time.deltaTime;
        transform.localEulerAngles = r;
    }
}
