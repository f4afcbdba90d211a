/*
 * Makes the button open the shared pet property popup next to an icon, showing the localized text
 * for the serialized key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIPetPropBtn : MonoBehaviour
{
    [SerializeField]
    RectTransform icon;
    [SerializeField]
    string _key = string.Empty;

    public void Start()
    {    
        GetComponent<Button>().onClick.AddListener(OnBtnClick);
        // Without an assigned icon, the popup is anchored to the button's own rect.
        if (null == icon)
            icon = transform as RectTransform;
    }

    void OnBtnClick()
    {
        StartCoroutine(UIPetPropDesc.Show(icon, Language.GetText(_key)));
    }
}
