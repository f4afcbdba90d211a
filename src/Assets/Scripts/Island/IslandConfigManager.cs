/*
 * An empty component whose Start and Update callbacks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class IslandConfigManager : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
