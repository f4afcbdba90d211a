/*
 * Confirmation popup kept as a lazily loaded singleton from "Confirm/ConfirmPanel". Show applies a
 * ConfirmParms through SetParms, which sets the text, the confirm and share controls and a row of
 * message icons, and then opens the panel through the Popup component. OnConfirm saves the share
 * choice and runs either the share callback or the confirm callback before hiding. Hide closes the
 * popup and clears the pooled detail rows and icons, and an optional detail overlay lists each
 * message next to its icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

public class ConfirmPanel : MonoBehaviour
{
    private static ConfirmPanel mInstance;
    private static GameAssetRequest request;

    public Text content;
    public RectTransform main;
    public Button confirmButton;
    public Toggle shareToggle;
    public Transform msgIcons;
    public Sprite weaponMsgSocket;
    public GameObject detailPrefab;
    public Canvas canvas;


    private ConfirmParms mParms;
    private Popup popup;
    private CanvasGroup detail;
    private ObjectPool detailPool;
    private Vector2 initSizeDetal;
    private bool mVisible;
    private bool textChanged;

    void Awake()
    {
        confirmButton.onClick.AddListener(OnConfirm);

        popup = GetComponent<Popup>();
        popup.independent = true;

        // The detail overlay starts hidden; OnBtnDetailClick fades it in.
        detail = transform.FindChild("detail").GetComponent<CanvasGroup>();
        detail.gameObject.SetActive(false);

        detailPool = new ObjectPool(detailPrefab, 3, true);
        // The prefab's size is the base size for one line of text.
        initSizeDetal = main.sizeDelta;

        NewbieGuide.SetClickTarget("ConfirmButton", confirmButton.transform);
    }

    void OnEnable()
    {
    }

    void Update()
    {
        if (textChanged)
        {
            textChanged = false;
            // The panel grows by 16 units per extra line, so three lines add 32 to the base
            // height; the resize runs here after SetParms flags a change, not at the moment the
            // text is set.
            main.sizeDelta = initSizeDetal + Vector2.up * (content.cachedTextGenerator.lineCount - 1) * 16f;
        }
    }

    void OnDestroy()
    {
        request.Unload();
    }

    #region statics
    public static IEnumerator Show(ConfirmParms parms)
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Confirm/ConfirmPanel");
            yield return request;

            var prefab = request.asset as GameObject;
            var go = Instantiate(prefab);
            mInstance = go.GetComponent<ConfirmPanel>();
        }

        mInstance.SetParms(parms);
        mInstance.ShowInternal();
    }
    #endregion

    public void SetParms(ConfirmParms parms)
    {
        mParms = parms;
        content.text = parms.content;
        // Literal backslash-n pairs in the text become real line breaks.
        content.text = content.text.Replace("\\n", "\n");
        textChanged = true;
        confirmButton.gameObject.SetActive(parms.showConfirm);

        shareToggle.gameObject.SetActive(parms.showShare);
        // The toggle starts on if either the saved preference or the parameters say so.
        shareToggle.isOn = ConfirmPanel.ShareIsOn || parms.shareIsOn;

        if (mParms.msgs == null || mParms.msgs.Count <= 0)
        {
            msgIcons.gameObject.SetActive(false);
        }
        else
        {
            msgIcons.gameObject.SetActive(true);
            foreach (var tmpMsg in mParms.msgs.Keys)
            {
                var socketGo = new GameObject("Socket").AddComponent<Image>();
                socketGo.transform.SetParent(msgIcons, false);
                socketGo.sprite = weaponMsgSocket;
                socketGo.SetNativeSize();
                var iconGo = new GameObject("Icon").AddComponent<Image>();
                iconGo.transform.SetParent(socketGo.transform, false);
                // The message type's numeric value indexes the shared icon sprite list.
                iconGo.sprite = Global.assets.wantedAndPetIcon.sprites[(int) tmpMsg];
                iconGo.SetNativeSize();
                iconGo.GetComponent<RectTransform>().anchoredPosition = new Vector2(-0.5f, -2);
            }
        }
    }

    public void ShowInternal()
    {
        if (mVisible) return;
        mVisible = true;
        CoroutineProxy.Start(popup.Show(false));
        // Alpha is reset, so the detail overlay starts transparent at each show.
        detail.alpha = 0;
    }

    public IEnumerator Hide()
    {
        if (!mVisible) yield break;
        mVisible = false;
        // Pooled rows and icons are cleared only after the close animation finishes.
        yield return popup.Hide(false);

        detailPool.Recycle();
        for (int i = msgIcons.childCount - 1; i >= 0; i--)
        {
            Destroy(msgIcons.GetChild(i).gameObject);
        }
    }

    public void OnShare()
    {
        if (mParms.OnShare != null)
        {
            // A failing callback is logged, and the panel still closes.
            try
            {
                mParms.OnShare();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        CoroutineProxy.Start(Hide());
    }

    public static bool ShareIsOn
    {
        get
        {
            // A missing preference reads as 1, so sharing defaults to on.
            return UserPrefs.GetInt("ConfirmShare", 1) == 0 ? false : true;
        }
        set
        {
            UserPrefs.SetInt("ConfirmShare", value ? 1 : 0);
        }
    }

    public void OnConfirm()
    {
        ShareIsOn = shareToggle.isOn;
        // With the toggle on and sharing shown, the share path runs in place of the confirm
        // callback.
        if (shareToggle.isOn
            && mParms.showShare)
        {
            OnShare();
            return;
        }

        if (mParms.OnConfirm != null)
        {
            try
            {
                mParms.OnConfirm();
            }
            catch (System.Exception e)
            {
                    Debug.LogError(e.StackTrace);
            }
        }

        CoroutineProxy.Start(Hide());
    }

    public void OnBtnDetailClick()
    {
        if (mParms.msgs == null || mParms.msgs.Count <= 0)
        {
            return;
        }

        detail.gameObject.SetActive(true);
        HOTween.To(detail, 0.3f, new TweenParms().Prop("alpha", 1));

        // Rows are built only when the list is empty, so reopening the overlay reuses them.
        if (detail.transform.GetChild(0).childCount > 0)
        {
            return;
        }

        foreach (var tmpMsg in mParms.msgs.Keys)
        {
            var msg = detailPool.Retrive();
            msg.GetComponent<ConfirmPanelDetail>().Init(Global.assets.wantedAndPetIcon.sprites[(int) tmpMsg],
                mParms.msgs[tmpMsg]);
            msg.transform.SetParent(detail.transform.GetChild(0), false);
        }
    }

    public void CloseDetaile()
    {
        HOTween.To(detail, 0.3f, new TweenParms().Prop("alpha", 0).OnComplete((() =>
        {
            detail.gameObject.SetActive(false);
        })));
    }
}
