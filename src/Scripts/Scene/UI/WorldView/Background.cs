/*
 * Component whose Start does nothing, so it adds no behaviour when attached.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    void Start()
    {
    }
}
