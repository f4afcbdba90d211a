/*
 * Button that starts UIAssistant.Init as a coroutine on this component when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPetAssistant : MonoBehaviour
{
    
    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        StartCoroutine(UIAssistant.Init());
    }

}
