/*
 * Deactivates its GameObject once deactiveDelay seconds of game time have passed since it was last
 * enabled; re-enabling restarts the countdown.
 */
using UnityEngine;

public class AutoDeactive : MonoBehaviour {

    public float deactiveDelay = 5f;
    private float deactiveTime = 0f;

    void OnEnable()
    {
        deactiveTime = Time.time + deactiveDelay;
    }

    void Update()
    {
        if (Time.time > deactiveTime)
        {
            gameObject.SetActive(false);
        }
    }
}
