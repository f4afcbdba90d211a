/*
 * Gives the Text component the first font as soon as the object wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationTest : MonoBehaviour
{

    public Font font1;
    public Font font2;

    public Text text;

    void Awake()
    {
            text.font = font1;
    }

}
