/*
 * Runs the pet screen through one static instance, uiPet, that the static methods act on. ShowPets
 * loads the card prefab into a 20-object pool and instantiates the UI prefab on first use. It then
 * shows the pet list, waits for pet data and refreshes the fish and heart counts. Go2Detail and
 * FromDetailBack2Pets swap between the list and the detail view. A pending carry-status change is
 * sent through Pet.RequestStatusChange(false) when the panel closes or the app pauses or quits,
 * and the flag is then cleared. MaskAll dims the panel for carry mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keys for GetTransForPetGuide, which maps each one to a guide anchor transform.
/// </summary>
public enum PetGuideTrans
{
    levelUp, energy, updataInfo, firstClose, secondClose, carryArea,
}

public class UIPet : MonoBehaviour
{
    /// <summary>
    /// Card pool shared by the pet list, created with 20 objects on the first ShowPets.
    /// </summary>
    public static ObjectPool cardPool;
    Popup popUp;

    UIPets uiPets;
    UIPetDetail uiPetDetail;
    [SerializeField]
    GameObject loading;
    [SerializeField]
    Transform updataInfoTransForPetGuide;
    [SerializeField]
    Transform energyTransForPetGuide;
    [SerializeField]
    Transform levelUpTransForPetGuide;
    [SerializeField]
    Transform firstCloseTransForPetGuide;
    [SerializeField]
    Transform secondCloseTransForPetGuide;
    [SerializeField]
    Transform carryAreaTransForPetGuide;
    Text fish, heart;
    Button btnAddFish, btnAddHeart;
    [SerializeField]
    GameObject carryCancelTrigger;
    [SerializeField]
    GameObject carryTip;

    static float entranceAniDelayTime;
    /// <summary>
    /// Reports false whenever no instance exists, even if the stored flag is still true.
    /// </summary>
    public static bool active
    {
        get
        {
            if (uiPet == null) return false;
            return mActive;
        }
    }
    static bool mActive;

    bool _hasChangedCarryStatus;
    /// <summary>
    /// Per-instance flag exposed statically: it reads false and ignores writes when no instance
    /// exists.
    /// </summary>
    public static bool hasChangedCarryStatus
    {
        get
        {
            return uiPet != null && uiPet._hasChangedCarryStatus;
        }
        set
        {
            if (uiPet == null) return;
            uiPet._hasChangedCarryStatus = value;
        }
    }

    static GameAssetRequest requestUIPet;
    static GameAssetRequest requestUIPetCard;

    private static UIPet uiPet = null;

    /// <summary>
    /// Awake runs during the Instantiate in ShowPets, which is how uiPet is set before ShowPets
    /// reads it.
    /// </summary>
    void Awake()
    {
        uiPet = this;
        popUp = transform.GetComponent<Popup>();
        uiPets = transform.FindChild("Container/pets").GetComponent<UIPets>();
        uiPetDetail = transform.FindChild("Container/detail").GetComponent<UIPetDetail>();
        // The loading holder starts hidden, and Start fills it with the shared loading prefab.
        loading.SetActive(false);
        fish = transform.FindChild("Container/left/Text").GetComponent<Text>();
        btnAddFish = transform.FindChild("Container/left/+").GetComponent<Button>();
        heart = transform.FindChild("Container/right/Text").GetComponent<Text>();
        btnAddHeart = transform.FindChild("Container/right/+").GetComponent<Button>();
        EventCenter.AddListener("HeartChanged", OnHeartChanged);
        EventCenter.AddListener("FishChanged", OnFishChanged);
        btnAddFish.onClick.AddListener(OnBuyFishClick);
        btnAddHeart.onClick.AddListener(OnBuyHeartClick);
    }

    void OnBuyFishClick()
    {
        // Before buying, the drawn pet model is hidden and Wait4ShowPet is started, and the carry
        // effect is turned off.
        PetCameraController.HideDraw(false);
        CoroutineProxy.Start(uiPetDetail.Wait4ShowPet());
        EventCenter.Invoke("PetCarryEffect", false);

        QuickBuy3Props.BuyFish();
    }

    void OnBuyHeartClick()
    {
        PetCameraController.HideDraw(false);
        CoroutineProxy.Start(uiPetDetail.Wait4ShowPet());
        EventCenter.Invoke("PetCarryEffect", false);

        QuickBuy3Props.BuyHeart();
    }

    void Start()
    {
        Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
    }

    void OnApplicationQuit()
    {
        // Quitting is handled like a pause so that a pending carry-status change is still sent.
        OnApplicationPause(true);
    }

    void OnApplicationPause(bool pause)
    {
        // Acts only on pause with a pending change, and clears the flag so the request is sent
        // once.
        if (!pause || !_hasChangedCarryStatus) return;
        //退出游戏,调用改变状态的接口
        Pet.RequestStatusChange(false);
        _hasChangedCarryStatus = false;
    }

    void OnHeartChanged(object args)
    {
        heart.text = Global.userData.heart.ToString();
    }

    void OnFishChanged(object args)
    {
        fish.text = Global.userData.fishCount.ToString();
    }

    public static IEnumerator ShowPets()
    {
        float time = Time.time;
        Global.locked = true;
        if (uiPet == null)
        {
            requestUIPetCard = GameAssets.LoadAsync<GameObject>("Pet/UI_PetCard");
            yield return requestUIPetCard;
            cardPool = new ObjectPool(requestUIPetCard.asset as GameObject, 20, true);

            requestUIPet = GameAssets.LoadAsync<GameObject>("Pet/UI_Pet");
            yield return requestUIPet;
            Instantiate(requestUIPet.asset as GameObject);
        }

        // Carry mode UI is reset each time the panel opens.
        uiPet.carryCancelTrigger.SetActive(false);
        uiPet.carryTip.SetActive(false);

        Pet.needShowRedPoint = false;
        uiPet.fish.text = string.Empty;
        // The currency boxes sit at sibling index 2 in the list view, and Go2Detail moves them
        // last.
        uiPet.fish.transform.parent.SetSiblingIndex(2);
        uiPet.heart.text = string.Empty;
        uiPet.heart.transform.parent.SetSiblingIndex(2);
        // Waits out the rest of the main UI tween after the load time. For example, a 0.5 s tween
        // with 0.2 s already spent loading and no entrance delay waits 0.3 s.
        yield return new WaitForSeconds(Config.MainUITweenDuration - (Time.time - time) + entranceAniDelayTime);
        Global.locked = false;

        BackInfo info = new BackInfo(uiPet.name);
        // The back button closes through OnClickBtnBack, which steps back from the detail view
        // before closing.
        info.close = uiPet.OnClickBtnBack;
        EventCenter.Invoke("WindowChange", info);
        uiPet.uiPets.Show();
        mActive = true;
        CoroutineProxy.Start(uiPet.popUp.Show(false));

        // Turns the main camera off once the popup has finished showing; HidePanel turns it back
        // on.
        CoroutineProxy.Start(uiPet.Wait4HideModels());

        uiPet.loading.SetActive(true);
        // Data is requested only if none is loaded and no load is running. The loop then also
        // waits for any carry operation to finish.
        if (!Pet.isLoading && Pet.datas.Count <= 0) Pet.LoadDatas(null);
        while (Pet.isLoading || Pet.isCarring)
            yield return 0;

        // With no data the currency labels stay empty, as they were cleared above.
        if (Pet.datas.Count <= 0)
        {
            NetUtils.BadNetwork();
        }
        else
        {
            uiPet.OnFishChanged(null);
            uiPet.OnHeartChanged(null);
        }
        uiPet.loading.SetActive(false);

        uiPet.uiPets.RefreshPanel();
        // Leaves carry mode; MaskAll returns early if already unmasked.
        uiPet.MaskAll(false);
        if (PetGuide.isValidStep(4, (int)PetGuideSign.Carry))
        {
            PetGuide.uiPetShow = true;
        }
    }

    IEnumerator Wait4HideModels()
    {
        yield return new WaitForSeconds(popUp.showDuration);
        Global.camera.cameraEnabled = false;
    }

    public static void Go2Detail(int id = 0)
    {
        if (uiPet == null)
            return;
        uiPet.uiPets.Hide();
        uiPet.uiPetDetail.Show(id);
        uiPet.fish.transform.parent.SetAsLastSibling();
        uiPet.heart.transform.parent.SetAsLastSibling();
    }

    public static IEnumerator FromDetailBack2Pets()
    {
        // Does nothing while the add-energy effect is playing.
        if (uiPet == null || PetAddEnergyEffect.isPlaying) yield break;
        PetCameraController.HideDraw(false);
        PetGuide.closingFinished = true;
        uiPet.uiPets.Show();
        uiPet.uiPetDetail.Hide();
        uiPet.uiPets.RefreshPanel();
        uiPet.fish.transform.parent.SetSiblingIndex(2);
        uiPet.heart.transform.parent.SetSiblingIndex(2);
    }

    public static void Hide()
    {
        // Only closes when the pet list is showing.
        if (uiPet == null || !uiPet.uiPets.gameObject.activeInHierarchy)
            return;
        uiPet.HidePanel();
    }

    public void OnClickBtnBack()
    {
        // In the detail view, back returns to the list instead of closing the panel.
        if (UIPetDetail.isShowing)
        {
            StartCoroutine(FromDetailBack2Pets());
            return;
        }

        HidePanel();
        BackInfo back = new BackInfo(uiPet.name);
        back.isCleanList = true;
        EventCenter.Invoke("CloseWindow", back);
    }

    void HidePanel()
    {
        uiPets.Hide();
        mActive = false;
        CoroutineProxy.Start(popUp.Hide(false));
        Global.camera.cameraEnabled = true;
        BackInfo back = new BackInfo(uiPet.name);
        EventCenter.Invoke("CloseWindow", back);

        // A pending carry-status change is sent on close and cleared.
        if (hasChangedCarryStatus)
        {
            Pet.RequestStatusChange(false);
            hasChangedCarryStatus = false;
        }
    }

    public static bool isMask
    {
        get
        {
            if (uiPet == null) return false;
            return uiPet.maskStatus;
        }
    }
    bool maskStatus;
    /// <summary>
    /// Dims every Image, Text and Outline by 0.2 and restores them by 5, forcing alpha to 1.
    /// Objects whose names end in "_" are skipped. For example, a channel at 0.8 becomes 0.16 and
    /// then 0.8 again. The early return keeps the two factors paired.
    /// </summary>
    public void MaskAll(bool isShow)
    {
        if (maskStatus == isShow) return;
        maskStatus = isShow;
        carryCancelTrigger.SetActive(maskStatus);
        carryTip.SetActive(maskStatus);
        foreach (Image im in transform.GetComponentsInChildren<Image>())
        {
            if (im.name.EndsWith("_")) continue;
            Color c = im.color;
            c *= isShow ? 0.2f : 5f;
            c.a = 1;
            im.color = c;
        }
        foreach (Text text in transform.GetComponentsInChildren<Text>())
        {
            if (text.name.EndsWith("_")) continue;
            Color c = text.color;
            c *= isShow ? 0.2f : 5f;
            c.a = 1;
            text.color = c;
        }
        foreach (Outline outline in transform.GetComponentsInChildren<Outline>())
        {
            if (outline.name.EndsWith("_")) continue;
            Color c = outline.effectColor;
            c *= isShow ? 0.2f : 5f;
            c.a = 1;
            outline.effectColor = c;
        }
        foreach (Spine.Unity.SkeletonGraphic sg in transform.GetComponentsInChildren<Spine.Unity.SkeletonGraphic>())
        {
            Color c = sg.color;
            c *= isShow ? 0.2f : 5f;
            // Spine colors are scaled with their alpha, so alpha is scaled back the other way. For
            // example, alpha 1 × 0.2 × 5 = 1.
            c.a *= isShow ? 5f : 0.2f;
            sg.color = c;
        }
        // Unmasking relights each card's pet image, and masking calls Leap on each card.
        if (!maskStatus)
        {
            foreach (UIPetCard card in uiPets.GetComponentsInChildren<UIPetCard>())
            {
                card.LightRawImg();
            }
        }
        else
            foreach (UIPetCard card in uiPets.GetComponentsInChildren<UIPetCard>())
            {
                card.Leap();
            }
    }

    // 点击详情框以外空白区域，退出变成状态
    public void OnCarryCancelTriggerClick()
    {
        // Ignored while the guide runs, so the guide controls carry mode.
        if (PetGuide.isGuiding)
            return;
        MaskAll(false);
    }

    public static UIPetCard FindPetCard(int id)
    {
        // Requires that the panel instance exists.
        return uiPet.uiPets.FindCard(id);
    }

    public static Transform GetTransForPetGuide(PetGuideTrans trans)
    {
        switch (trans)
        {
            case PetGuideTrans.levelUp: return uiPet.levelUpTransForPetGuide;
            case PetGuideTrans.energy: return uiPet.energyTransForPetGuide;
            case PetGuideTrans.updataInfo: return uiPet.updataInfoTransForPetGuide;
            case PetGuideTrans.firstClose: return uiPet.firstCloseTransForPetGuide;
            case PetGuideTrans.secondClose: return uiPet.secondCloseTransForPetGuide;
            // The carry-area anchor is the carry area's first socket rather than a serialized
            // field.
            case PetGuideTrans.carryArea: return uiPet.uiPets.carryArea.Get1stSocket();
            default: return null;
        }
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("HeartChanged", OnHeartChanged);
        EventCenter.RemoveListener("FishChanged", OnFishChanged);
        if (requestUIPet != null) requestUIPet.Unload();
        if (requestUIPetCard != null) requestUIPetCard.Unload();
    }
}
