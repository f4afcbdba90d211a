/*
 * Colors the camera background by hour: noonColor from 6 through 20 inclusive and nightColor
 * otherwise. For example, 20:59 still counts as noon and 21:00 as night.
 */
using UnityEngine;
using System.Collections;

public class SetWaterTime : MonoBehaviour {

    Color currentColor;
    public Color noonColor;
    public Color nightColor;
    public Camera mCamera;

    int mHour = 0;

    // Use this for initialization
    void Start() {
        SetHour(System.DateTime.Now.Hour);
    }

    IEnumerator Start_Debug() {
        while (true) {
            yield return new WaitForSeconds(1);
            SetHour(mHour++);
        }
    }

    private void SetHour(int hour) {
        if (mCamera != null) {
            // The modulo wraps the ever-growing counter used by Start_Debug back into 0 to 23.
            hour = hour % 24;
            if (hour >= 6 && hour <= 20)
                currentColor = noonColor;
            else
                currentColor = nightColor;
            mCamera.backgroundColor = currentColor;
        }
    }
}
