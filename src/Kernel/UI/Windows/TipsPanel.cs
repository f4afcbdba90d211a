/*
 * Shows queued tip popups one at a time from a single panel that is created on first use. Show
 * appends to parallel static title and content lists; the first call loads and instantiates the
 * Tips prefab, and later calls start _Show only if the panel is not already showing. _Show takes
 * the oldest entry each time the popup is closed. Hide counts ShowCount down, and OnDestroy uses
 * that count to decide whether the loaded asset is unloaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TipsPanel : MonoBehaviour 
{ 
    public Text tittle;
    public Text content;
    static TipsPanel mInstance;
    public Popup popup;

    bool visible;
    public static bool isIniting = false;
    static GameAssetRequest request;

    static List<string> titles = new List<string>();
    static List<string> contents = new List<string>();

    /// <summary>
    /// Incremented for each Show and decremented for each Hide; OnDestroy unloads the asset request
    /// only when this is back to 0.
    /// </summary>
    static int ShowCount = 0;

    void Awake() {
        popup.independent = true;
        popup.isPopup = false;
    }

    public static void Show(string content, string title = "") 
    {
        ShowCount++;
        contents.Add(content);
        titles.Add(title);
        // isIniting stops a second Show during the asynchronous load from creating another panel;
        // the new text simply waits in the lists.
        if (mInstance == null && !isIniting)
        {
            CoroutineProxy.StartWithoutStop(ShowPanel(content, title));
        }
        else if (mInstance != null && !mInstance.visible)
        {
            CoroutineProxy.StartWithoutStop(mInstance._Show());
        }
    }

    static IEnumerator ShowPanel(string content, string title = "")
    {
        isIniting = true;
        request = GameAssets.LoadAsync<GameObject>("SmallFunction/Tips");
        yield return request;
        mInstance = Instantiate(request.asset as GameObject).GetComponent<TipsPanel>();
        isIniting = false;
        yield return mInstance._Show();
    }

    IEnumerator _Show()
    {
        if (visible)
        {
            yield break;
        }
        while (contents.Count > 0)
        {
            // Waits until the previous popup is closed before taking the next entry.
            while (popup.gameObject.activeSelf)
            {
                yield return null;
            }
            if (contents.Count > 0)
            {
                content.text = contents[0];
                tittle.text = titles[0];
                // Titles and contents are removed together so that index 0 stays paired.
                contents.RemoveAt(0);
                titles.RemoveAt(0);
                visible = true;
                yield return popup.Show();
            }
        }
    }

    public void Hide() 
    { 
        visible = false;
        ShowCount--;
        StartCoroutine(popup.Hide());
    }

    void OnDestroy()
    {
        isIniting = false;
        titles.Clear();
        contents.Clear();
        if (ShowCount == 0)
        {
            request.Unload();
        }
    }

}
