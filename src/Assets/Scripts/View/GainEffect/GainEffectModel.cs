/*
 * Singleton popup that shows a gained reward with an effect, a formatted message, a mask fade and
 * a sound. Start loads the UIEffect prefab asynchronously, and the lazy properties instantiate it
 * through InitUIEffect on first use, so they need that load to be finished. Play sets the status,
 * activates the background and the reward effect, writes the text and brings the popup to the
 * front. The hide button runs Hide, which fades the mask out and deactivates the popup after the
 * fade. Objects registered with SetEffect sit in an array indexed by the GainEffect value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GainEffectModel : MonoBehaviour {
    public static GainEffectModel Instance;

    [HideInInspector]
    private GameObject[] GainEffects;

    private Text msg;
    private UIEffect effect;
    private GameObject ui;
    private Button btnHide;

    private GameObject UIEffectPrefab;
    private GameObject UIEffectGO;
    private GainEffect status = GainEffect.none;

    public static bool active
    {
        // Checks the ui field before the UI property, so asking does not instantiate the popup;
        // unlike isPlaying, it requires the popup to be active in the hierarchy.
        get {
            return Instance != null 
                && Instance.ui != null
                && Instance.UI.activeInHierarchy
                ; 
        }
    }

    private Text Msg
    {
        get
        {
            if (msg == null)
            {
                InitUIEffect();
            }
            return msg;
        }
    }

    public UIEffect uiEffect
    {
        get
        {
            if (effect == null)
            {
                InitUIEffect();
            }
            return effect;
        }
    }

    private GameObject UI
    {
        get
        {
            if (ui == null)
            {
                InitUIEffect();
            }
            return ui;        
        }

    }

    public Button BtnHide
    {
        get
        {
            if (btnHide== null)
            {
                InitUIEffect();
            }
            return btnHide;
        }
        set
        {
            btnHide = value;
        }
    }

    public bool isPlaying {
        get { return ui != null && ui.activeSelf; }
    }

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // SetEffect and Get need Start to have run, since the array is created here.
        GainEffects = new GameObject[11];

        ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Common/UIEffect");
        // Yields until the asynchronous load finishes; until then UIEffectPrefab is null.
        yield return request;
        UIEffectPrefab = request.asset as GameObject;
    }

    void OnDestroy()
    {
        Reset();
        GainEffects = null;
    }

    public void Reset()
    {
        if (GainEffects != null)
        {
            // Destroys registered objects from the last index down; the entries stay in the array.
            for (int i = GainEffects.Length ; i > 0 ; --i)
            {
                if(GainEffects[i - 1] != null)
                    Destroy(GainEffects[i - 1]);
            }
        }
    }

    public void SetEffect(GainEffect ge, GameObject go)
    {
        if(go == null)
        {
            Debug.LogWarning("传入的特效对象为空");
            return;
        }        
        // A later call for the same effect replaces the stored object without destroying the old
        // one.
        GainEffects[(int)ge] = go;
    }

    public GameObject Get(GainEffect ge, bool SetRewardAnimator = true)
    {
        // Only background and none come from the registered array and may be null; every other
        // value resolves to the shared UIEffect object, after GetReward selects its reward when
        // SetRewardAnimator is true.
        switch (ge)
        {
            case GainEffect.background:
            case GainEffect.none:
                return GainEffects[(int)ge];
            default:
                if (SetRewardAnimator)
                    return GetReward(ge);
                else
                    return uiEffect.gameObject;
        }
    }

    public void Play(GainEffect ge, int num)
    {
        SetStatus(ge);
        Global.maskActive = true;
        uiEffect.mask.FadeIn();
        Get(GainEffect.background).SetActive(true);
        // For a reward type this goes through GetReward, so the shown reward matches status.
        Get(status).SetActive(true);
        string str = string.Empty;

        uiEffect.extraEnergy.SetActive(false);

        UI.SetActive(true);
        // Name and count at size 32, a blank line, then the description; for fish and 5 it reads
        // the fish name, X 5, then its pay description.
        string numFormat = "<size=32>{0} X {1}</size>\r\n\r\n{2}";
        switch (status)
        {
            case GainEffect.money:
                // The localized template receives num as its {0}, and the whole text is shown at
                // size 40.
                str = string.Format("<size=40>" + Language.GetText("UI.actionBonus.money") + "</size>", num);
                break;
            case GainEffect.energy:
                str = string.Format("<size=40>" + Language.GetText("UI.actionBonus.tili") + "</size>", num);
                break;
            case GainEffect.wanted:
                str = string.Format(numFormat, PropertyUtils.PropertyName("tongjiling"), num, PropertyUtils.GetDescribe4Pay("tongjiling"));
                break;
            case GainEffect.heart:
                str = string.Format(numFormat, PropertyUtils.PropertyName("heart"), num, PropertyUtils.GetDescribe4Pay("heart"));
                break;
            case GainEffect.fish:
                str = string.Format(numFormat, PropertyUtils.PropertyName("fish"), num, PropertyUtils.GetDescribe4Pay("fish"));
                break;
            case GainEffect.vip:
                // The vip text shows the user's current vip level, while num goes to the extra
                // energy counter.
                str = string.Format(PropertyUtils.GetDescribe4Pay("vip"), Global.userData.vip);
                uiEffect.extraEnergy.SetActive(true);
                uiEffect.SetExtraEnergyNum(num);
                break;
            case GainEffect.speaker:
                str = string.Format(numFormat, PropertyUtils.PropertyName("speaker"), num, PropertyUtils.GetDescribe4Pay("speaker"));
                break;
            case GainEffect.summon:
                str = string.Format(numFormat, PropertyUtils.PropertyName("summon"), num, PropertyUtils.GetDescribe4Pay("summon"));
                break;
            case GainEffect.shell:
                str = string.Format(numFormat, PropertyUtils.PropertyName("dungeongun"), num, PropertyUtils.GetDescribe4Pay("dungeongun"));
                break;
            case GainEffect.diamond:
                str = string.Format(numFormat, PropertyUtils.PropertyName("diamond"), num, PropertyUtils.GetDescribe4Pay("diamond"));
                break;
            default:
                break;
        }

        // Sound plays for every reward except money.
        if (status != GainEffect.money && status != GainEffect.none && status != GainEffect.background)
        {
            AudioPlayer.Play("GainReward.mp3");
        }

        SetMsg(str);

        UI.transform.SetAsLastSibling();
        Global.maskActive = false;
    }

    /// <summary>
    /// 查看任务进度再打开本界面的,规避关闭主操作，引发二次打开奖励离开画面
    /// </summary>
    IEnumerator Hide(UserPropertyType type = UserPropertyType.Default)
    {
        BtnHide.gameObject.SetActive(false);
        BtnHide.gameObject.SetActive(true);
        Get(GainEffect.background).SetActive(false);
        // Without the reward flag, Get skips SetReward; the null check matters for background and
        // none, whose array entries may be empty.
        if (Get(status, false) != null)
        {
            Get(status, false).SetActive(false);
        }
        uiEffect.mask.FadeOut();
        // Waits out the fade before deactivating, so the fade stays visible.
        yield return new WaitForSeconds(uiEffect.mask.duration);
        UI.SetActive(false);
    }

    public void SetStatus(GainEffect ge)
    {
        status = ge;
    }

    private GainEffect GetStatus()
    {
        return status;
    }

    /// <summary>
    /// Click handler added to the popup's hide button in InitUIEffect; it starts Hide through
    /// CoroutineProxy.
    /// </summary>
    public void Btn_Hide()
    {
        CoroutineProxy.Start(Hide());
    }

    private void SetMsg(string str)
    {
        Msg.text = str;
    }

    private void InitUIEffect()
    {
        // Each field is filled only when null, so repeated calls reuse the single instantiated
        // popup.
        if (UIEffectGO == null)
        {
            UIEffectGO = GameObject.Instantiate(UIEffectPrefab) as GameObject;
        }

        if (effect == null)
        {
            effect = UIEffectGO.GetComponent<UIEffect>();
        }

        if (msg == null)
        {
            msg = effect.msg;
        }

        if (ui == null)
        {
            ui = effect.UI;
        }

        if (btnHide == null)
        {
            btnHide = effect.btnHide;
            // Added only when btnHide is first filled here, so a button assigned through the
            // BtnHide setter gets no listener.
            btnHide.onClick.AddListener(Btn_Hide);
        }
    }


    public GameObject GetReward(GainEffect ge)
    {
        string str = string.Empty;
        // Maps each reward to the key SetReward expects, the same keys Play passes to
        // PropertyUtils; values without a case pass an empty string.
        switch (ge)
        {
            case GainEffect.money:
                str = "money";
                break;
            case GainEffect.energy:
                str = "tili";
                break;
            case GainEffect.wanted:
                str = "tongjiling";
                break;
            case GainEffect.heart:
                str = "heart";
                break;
            case GainEffect.fish:
                str = "fish";
                break;
            case GainEffect.vip:
                str = "vip";
                break;
            case GainEffect.summon:
                str = "summon";
                break;
            case GainEffect.shell:
                str = "dungeongun";
                break;
            case GainEffect.speaker:
                str = "speaker";
                break;
            case GainEffect.diamond:
                str = "diamond";
                break;
            default:
                break;
        }
        uiEffect.SetReward(str);
        return uiEffect.gameObject;
    }
}
