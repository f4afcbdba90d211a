/*
 * On start, replaces this Image's sprite with the one LocalizationSprite returns and resizes the
 * Image to that sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelLocalizationText : MonoBehaviour
{
    void Start()
    {
        Image image = GetComponent<Image>();
        LocalizationSprite localization = GetComponent<LocalizationSprite>();
        image.sprite = localization.GetSprite();
        image.SetNativeSize();
    }
}
