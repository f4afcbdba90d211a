/*
 * Gives the object's Rigidbody an initial spin, set in the inspector, when the object wakes;
 * without a Rigidbody nothing happens.
 */
using UnityEngine;

public class AngularVelocity : MonoBehaviour
{
    public Vector3 angularVelocity;

    void Awake()
    {
        Rigidbody ri = GetComponent<Rigidbody>();
        if (ri != null)
        {
            ri.angularVelocity = angularVelocity;
        }
    }
}
