/*
 * Shows one shared speaker tip popup, loaded on demand from MyFriends/UI_SpeakerTip. ShowTip waits
 * for Initialize, which loads and instantiates the prefab only while no instance exists. Awake
 * records the instance in _tip. Showing registers HidePanel as the window's close action and
 * increments MyChatMgr's speakerTipCount; the button sets that count to 3 and hides the tip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UISpeakerTip : MonoBehaviour
{
    [SerializeField]
    private Popup popUp;
    [SerializeField]
    private Text btn;
    [SerializeField]
    private Toggle toggle;

    private static UISpeakerTip _tip;
    private static GameAssetRequest _request;

    private ShopListItem item;

    static IEnumerator Initialize()
    {
        if (_tip == null)
        {
            // The ?? operator reuses a request that is already under way, so overlapping calls
            // wait on the same load.
            _request = _request ?? GameAssets.LoadAsync<GameObject>("MyFriends/UI_SpeakerTip");
            yield return _request;
            _tip = (Instantiate(_request.asset as GameObject) as GameObject).GetComponent<UISpeakerTip>();
        }
    }

    void Awake()
    {
        _tip = this;
        popUp.independent = true;
    }

    public static IEnumerator ShowTip()
    {
        yield return Initialize();

        CoroutineProxy.Start(_tip.popUp.Show());
        BackInfo info = new BackInfo(_tip.name);
        info.close = _tip.HidePanel;
        EventCenter.Invoke("WindowChange", info);

        _tip.btn.text = Language.GetText("UI.Speaker.Confirm");
        _tip.toggle.gameObject.SetActive(true);
        _tip.toggle.isOn = false;

        _tip.transform.SetAsLastSibling();

        MyChatMgr.instance.speakerTipCount++;
    }

    public void OnBtnClick()
    {
        MyChatMgr.instance.speakerTipCount = 3;
        HidePanel();
    }

    public void HidePanel()
    {
        StartCoroutine(popUp.Hide());
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);
    }

    void OnDestroy()
    {
        // After the instance is destroyed, the next ShowTip loads the asset again.
        _request.Unload();
        _request = null;
    }
}
