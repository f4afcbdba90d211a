/*
 * Shows a popup with the user's id and client version. The popup comes from a prefab that is
 * loaded the first time and then kept as a single static instance. Show loads and instantiates it
 * while Global.locked is set, then ShowInternal announces the window through EventCenter and opens
 * the popup. The close button and the update button both end in HideInternal, which undoes those
 * steps in reverse.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AboutPanel : MonoBehaviour
{
    private static AboutPanel mInstance;

    public Popup popup;
    public Button closeButton;
    public Button updateButton;

	public Text userId;
	public Text version;

    static GameAssetRequest request;

    void Awake()
    {
        popup.independent = true;
    }

    void Start()
    {
        // The localized templates hold {UID} and {VERSION} placeholders, which are filled from
        // Global.userData once, in Start, and not refreshed on later shows.
        userId.text = Language.GetText("About.userId").Replace("{UID}", Global.userData.uid.ToString());
        version.text = Language.GetText("About.version").Replace("{VERSION}", Global.userData.version);

        closeButton.onClick.AddListener(HideInternal);
        updateButton.onClick.AddListener(OnUpdate);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    public static IEnumerator Show()
    {
        if (mInstance == null)
        {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("Settings/AboutPanel");
            yield return request;

            GameObject prefab = request.asset as GameObject;
            GameObject go = GameObject.Instantiate(prefab);
            mInstance = go.GetComponent<AboutPanel>();
            Global.locked = false;
        }

        yield return mInstance.ShowInternal();
    }

    IEnumerator ShowInternal()
    {
        BackInfo info = new BackInfo(name);
        // HideInternal goes out as the close action of the WindowChange event, so closing by that
        // route runs the same steps as the close button.
        info.close = HideInternal;

        EventCenter.Invoke("WindowChange", info);
        SettingsPanel.OnChildShow(true);

		yield return popup.Show(false);
    }

	void HideInternal()
    {
        SettingsPanel.OnChildHide(true);
        CoroutineProxy.Start(popup.Hide(false));

        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);
    }

    void OnUpdate()
    {
        // The update check is started on CoroutineProxy rather than on this component, and the
        // panel hides right after starting it.
        CoroutineProxy.Start(UpdatePanel.CheckUpdate(true, true));
        HideInternal();
    }
}
