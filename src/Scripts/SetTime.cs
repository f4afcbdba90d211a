/*
 * Sets the renderer material's _Percent from the clock as (hour + 1) / 24, e.g. 11:xx gives 0.5
 * and 23:xx gives 1.0.
 */
using UnityEngine;
using System.Collections;

public class SetTime : MonoBehaviour {
    private int hour;
    // Use this for initialization
    void Start() {
        gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Percent", (System.DateTime.Now.Hour + 1) / 24.0f);
    }

    IEnumerator Start_Debug() {
        while (true) {
            yield return new WaitForSeconds(1);
            gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Percent", (hour++) % 24 / 24.0f);
        }
    }
}
