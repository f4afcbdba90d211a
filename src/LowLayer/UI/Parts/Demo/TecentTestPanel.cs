/*
 * Close disables the button to block repeat clicks, waits for the popup's hide, then destroys the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TecentTestPanel : MonoBehaviour
{
    public Popup pop;
    public Button button;

    public void Close()
    {
        button.interactable = false;
        CoroutineProxy.StartWithoutStop(Hide());
    }

    System.Collections.IEnumerator Hide()
    {
        yield return pop.Hide(true);
        Destroy(gameObject);
    }
}
