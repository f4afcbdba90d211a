/*
 * Shows pet-skill buttons as a sliding row on a popup, lets the player use a skill or feed a pet,
 * and records the pet in use. A single instance lives in skillSelector. The static Show loads it
 * from an asset on first call, and ShowPanel fills the row from an ObjectPool that Awake builds
 * asynchronously. Clicking a pet either uses its skill at once or opens a content panel with its
 * energy and a feed button. UseSkill stores the pet in the static usingId, which the isUsing*
 * properties expose to other code. usingId and the remembered pet list survive the instance and
 * are cleared when the camera returns to Play, or usingId by CleanUsing.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class UISkillSelector : MonoBehaviour, IDragable {
    /// <summary>
    /// Both asset requests are kept so OnDestroy can unload them.
    /// </summary>
    static GameAssetRequest request;
    static GameAssetRequest requestItem;

    Popup popUp;
    static UISkillSelector skillSelector = null;
    /// <summary>
    /// Static, so a later Show with no argument reuses the last pet list even after the instance is
    /// rebuilt.
    /// </summary>
    static int[] showingPets;
    ObjectPool btnPool;
    int curId;
    /// <summary>
    /// The getter parses the text before the '/', so "30/100" reads as 30. SetContent tweens this
    /// property so the energy text counts up. The setter rounds the value and does nothing for an
    /// invalid curId.
    /// </summary>
    public float showingMp{
        get{
            return (float)Convert.ToDouble(energyText.text.Split('/')[0]);
        }
        set{
            if(!Pet.CheckID(curId)) return;
            energyText.text = string.Format("{0}/{1}", Mathf.RoundToInt(value), Pet.datas[curId].mpMax);
        }
    }
    public static bool isUsingPet{
        get{
            // 0 means no pet in use. Each isUsing property below compares usingId with one fixed
            // pet id.
            return usingId != 0;
        }
    }
    public static bool isUsingShark{
        get{
            return usingId == 6;
        }
    }
    public static bool isUsingGoldFish{
        get{
            return usingId == 1;
        }
    }
    public static bool isUsingElectricEel{
        get{
            return usingId == 2;
        }
    }
    public static bool isUsingOctopus{
        get{
            return usingId == 4;
        }
    }
    /// <summary>
    /// Set by UseSkill and cleared by CleanUsing or by the camera returning to Play.
    /// </summary>
    static int usingId;
    [SerializeField] Text left;
    [SerializeField] Text petNick;
    [SerializeField] Text contentText;
    [SerializeField] Text energyText;
    [SerializeField] Transform petSocket;
    [SerializeField] RectTransform soon;
    [SerializeField] RectTransform icon;
    [SerializeField] RectTransform energyVolume;
    [SerializeField] GameObject content;
    [SerializeField] GameObject energy;
    [SerializeField] GameObject btnUse;
    [SerializeField] GameObject btnFeed;
    [SerializeField] Button contentBtn;
    [SerializeField] Button btnCloseContent;
    bool _isPlayingEffect;
    public static bool active{
        get{
            // True only while an instance exists and its popup is visible.
            return skillSelector != null && skillSelector.popUp.visible;
        }
    }
    public static bool isPlayingEffect{
        get{
            return skillSelector != null && skillSelector._isPlayingEffect;
        }
    }
    public static void CleanUsing(){
        usingId = 0;
    }
    void Awake(){
        popUp = transform.GetComponent<Popup>();
        popUp.independent = true;
        content.SetActive(false);
        // The content starts hidden and fully transparent, so SetContent can fade it in. Its first
        // child is kept active so it shows during that fade.
        content.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        content.transform.GetChild(0).gameObject.SetActive(true);
        icon.GetComponent<Button>().onClick.AddListener(OnIconClick);
        contentBtn.onClick.AddListener(OnBtnClick);
        btnCloseContent.onClick.AddListener(CloseContent);
        // The CameraStatus handler is static and removes itself on Play. PetDataChange is removed
        // in OnDestroy.
        EventCenter.AddListener("CameraStatus", OnCameraMove);
        // btnPool stays null until the prefab loads; ShowPanel waits for it.
        CoroutineProxy.Start(InitPool());
        EventCenter.AddListener("PetDataChange", OnPetFeed);
    }

    void OnDestroy() {
        EventCenter.RemoveListener("PetDataChange", OnPetFeed);
        request.Unload();
        requestItem.Unload();
    }
    IEnumerator InitPool(){
        requestItem = GameAssets.LoadAsync<GameObject>("PetSkill/UI_SkillPet");
        yield return requestItem;
        btnPool = new ObjectPool(requestItem.asset as GameObject, 2, true);
    }
    void OnIconClick(){
        // When soon sits on the icon (within 0.1), the row is collapsed and this opens it;
        // otherwise it closes it.
        MoveSoon((soon.anchoredPosition - icon.anchoredPosition).magnitude <= 0.1f);
    }
    void MoveSoon(bool isShow, float delay = 0){
        AudioPlayer.Play("Meau.mp3");
        petSocket.gameObject.SetActive(true);
        HOTween.Kill(soon);
        Vector2 newAnchor = icon.anchoredPosition;
        if(isShow){
            // The row extends one 145-unit slot per pet plus one. For example, 3 pets move soon
            // 580 units right of the icon.
            newAnchor.x = icon.anchoredPosition.x + (showingPets.Length + 1) * 145;
        }
        HOTween.To(soon, 0.5f, new TweenParms().Prop("anchoredPosition", newAnchor).Delay(delay).OnComplete(()=>{
            // petSocket is on during the tween and stays on only when opening. Closing also closes
            // the content panel.
            petSocket.gameObject.SetActive(isShow);
            if(!isShow){
                CloseContent();
            }
        }));
    }
    void OnBtnClick(){
        // Clicks are ignored while the energy effect plays. With no hearts, the shop opens
        // whichever button is shown.
        if(PetAddEnergyEffect.isPlaying)return;
        if(Global.userData.heart <= 0){
            CoroutineProxy.Start(OpenShop());
        }else if(btnUse.activeSelf){
            CoroutineProxy.Start(UseSkill());
        }else if(btnFeed.activeSelf){
            Pet.Feed(curId, 1);
        }
    }
    /// <summary>
    /// Hides this panel and the panels of the current camera mode, opens shop tab 2 after 0.5s and
    /// waits while Global.busy. It then restores those panels and re-shows the selector with the
    /// remembered pets.
    /// </summary>
    IEnumerator OpenShop(){
        HidePanel();
        CashKingPanel cashKing = null;
        switch(Global.camera.status){
            case CameraStatus.Attack:
                AttackTargetPanel.Hide();
                AttackSelect.Hide();
                break;
            case CameraStatus.Steal:
                // cashKing is found only in Steal mode; the restore below uses it again only in
                // that mode.
                cashKing = FindObjectOfType<CashKingPanel>();
                cashKing.OnSelect();
                StealSelect.Hide();
                break;
        }
        yield return new WaitForSeconds(0.5f);
        UIShop.Show(2);
        while(Global.busy){
            yield return 0;
        }
        switch(Global.camera.status){
            case CameraStatus.Attack:
                CoroutineProxy.Start(AttackTargetPanel.Show());
                CoroutineProxy.Start(AttackSelect.Show());
                break;
            case CameraStatus.Steal:
                cashKing.Show();
                CoroutineProxy.Start(StealSelect.Show());
                break;
        }
        CoroutineProxy.Start(Show());
    }
    IEnumerator UseSkill(){
        // usingId is set before Hide. Pets 2 and 4 apply their effect through other controllers
        // and end here, while any other pet instantiates its model and waits for its skill.
        usingId = curId;
        Hide();
        if(usingId == 2){
            FindObjectOfType<AttackController>().SetShellAsElectric();
            yield break;
        }
        if(usingId == 4){
            Global.stealController.OnUseOctopus();
            yield break;
        }
        GameObject pet = Instantiate(Pet.GetModel(usingId));
        PetModel petModel = pet.GetComponent<PetModel>();
        // isPlayingEffect reads this flag, so it is true only while the model's skill runs.
        _isPlayingEffect = true;
        yield return petModel.UseSkill(null);
        _isPlayingEffect = false;
    }
    void CloseContent(){
        // The first child is hidden while the background fades to clear over 0.5s. It is restored
        // before content is deactivated, ready for the next SetContent. curId is cleared at once,
        // not after the fade.
        content.transform.GetChild(0).gameObject.SetActive(false);
        HOTween.To(content.GetComponent<Image>(), 0.5f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).OnComplete(()=>{
            content.transform.GetChild(0).gameObject.SetActive(true);
            content.SetActive(false);
        }));
        curId = 0;
    }

    static void OnCameraMove(object obj){
        // The event carries the status as a boxed int. Only the first Play after registration is
        // handled, because the handler unregisters itself.
        CameraStatus status = (CameraStatus)(int)obj;
        if(status == CameraStatus.Play){
            EventCenter.RemoveListener("CameraStatus", OnCameraMove);
            usingId = 0;
            showingPets = null;
        }
    }

    void OnPetFeed(object obj){
        Hashtable data = (Hashtable)obj;
        // Feeds of any pet other than the one whose content is open are ignored.
        if((int)data["id"] != curId){
            return;
        }
        // With the effect, the bar and text animate to the new energy and the panel then closes.
        SetContent(true);
        left.text = string.Format(Language.GetText("UI.SkillSelector.Left"), Global.userData.heart);
        PetAddEnergyEffect.Show(btnFeed.transform.position, true);
        GetOptionByID(curId).GetComponent<UISkillPet>().UpdateMp();
    }

    public static IEnumerator Show(int[] newPets = null){
        // Ends early when neither new pets are given nor any are remembered.
        if(newPets == null || newPets.Length <= 0){
            if(showingPets == null || showingPets.Length <= 0){
                yield break;
            }
        }
        // The instance is created even when the selector is disabled; the panel is just not shown.
        if(skillSelector == null){
            request = GameAssets.LoadAsync<GameObject>("PetSkill/UI_SkillSelector");
            yield return request;
            GameObject prefab = request.asset as GameObject;
            GameObject go = Instantiate(prefab);
            skillSelector = go.GetComponent<UISkillSelector>();
        }
        // A call with no pet list after a skill was used, such as the re-show after the shop,
        // leaves the panel hidden.
        if(!selectorEnabled || (newPets == null && usingId > 0)){
            yield break;
        }
        CoroutineProxy.Start(skillSelector.ShowPanel(newPets));
    }
    IEnumerator ShowPanel(int[] newPets){
        if(newPets != null){
            showingPets = newPets;
        }
        if(showingPets == null || showingPets.Length <= 0){
			// With no pets to show, the instance destroys itself.
			Destroy(gameObject);
            yield break;
        }
        while(btnPool == null){
            yield return null;
        }
        CoroutineProxy.Start(popUp.Show());
        if(showingPets != null){
            // All pooled buttons are recycled first. Each new button is anchored to the one before
            // it, and the first to soon.
            btnPool.Recycle();
            RectTransform last = null;
            foreach(int id in showingPets){
                GameObject skillBtn = btnPool.Retrive();
                skillBtn.GetComponent<UISkillPet>().SetPet(id, last == null ? soon : last, OnOptionClick);
                last = skillBtn.transform as RectTransform;
                last.SetParent(petSocket, false);
                last.SetAsLastSibling();
                last.anchoredPosition = icon.anchoredPosition;
            }
            // soon goes first among its siblings so it draws behind the buttons.
            soon.SetAsFirstSibling();
        }
        soon.anchoredPosition = icon.anchoredPosition;
        petSocket.gameObject.SetActive(false);
        // The row opens by itself after 0.5s only if at least one shown pet can use its skill now.
        foreach(int id in showingPets){
            if(Pet.datas[id].canUseSkill){
                soon.anchoredPosition = icon.anchoredPosition;
                MoveSoon(true, 0.5f);
                break;
            }
        }
        CloseContent();
    }
    public static void Hide(){
        // Does nothing when there is no instance or the selector is disabled.
        if(skillSelector == null || !selectorEnabled){
            return;
        }
        skillSelector.HidePanel();
    }

    public static void Destroy() {
        if (skillSelector != null) {
            Destroy(skillSelector.gameObject);
        }
    }

    /*
    当前是初始阶段的引导时，直到宠物申请（引导）才会出现技能图标
    */
    static bool selectorEnabled{
        get{
            // Besides the Revenge step, the selector is enabled when guide is 0.
            return Global.userData.guide == 0 || Global.userData.guide == GuideStep.Revenge;
        }
    }
    void HidePanel(){
        CloseContent();
        CoroutineProxy.Start(popUp.Hide());
        MoveSoon(false);
    }
// Button Event
    public void OnOptionClick(int id){
        // A pet that can use its skill fires it at once. Otherwise clicks toggle its content
        // panel.
        curId = id;
        if(Pet.datas[id].canUseSkill){
            CoroutineProxy.Start(UseSkill());
        }else if(content.activeInHierarchy){
            CloseContent();
        }else{
            SetContent();
        }
    }
    void SetContent(bool withEffect = false){
        content.transform.GetChild(0).gameObject.SetActive(true);
        content.SetActive(true);
        HOTween.Kill(content.GetComponent<Image>());
        HOTween.To(content.GetComponent<Image>(), 0.5f, new TweenParms().Prop("color", Color.white));
        // Text keys append the pet id, so pet 3 reads "Pet.name3" and "Pet.skill3".
        petNick.text = Language.GetText(string.Format("{0}{1}", "Pet.name", curId));
        contentText.text = Language.GetText(string.Format("{0}{1}", "Pet.skill", curId));
        left.text = string.Format(Language.GetText("UI.SkillSelector.Left"), Global.userData.heart);
        // Pets whose status is notOwn get no action button and no energy bar.
        contentBtn.gameObject.SetActive(Pet.datas[curId].status != PetStatus.notOwn);
        if(!contentBtn.gameObject.activeSelf){
            energy.SetActive(false);
            return;
        }
        energy.SetActive(true);
        int mpValue = Pet.datas[curId].mp;
        int mpMaxValue = Pet.datas[curId].mpMax;
        if(withEffect){
            // The bar width maps mp/mpMax onto 8 to 252. For example, 50/100 gives 130. With the
            // effect, the bar and text start after a 2.1s delay and the panel closes when they
            // finish.
            HOTween.To(energyVolume, 0.5f, new TweenParms().Prop("sizeDelta", new Vector2(Mathf.Lerp(8f, 252f, mpValue / (float)mpMaxValue), 35f)).Delay(2.1f));
            HOTween.To(this, 0.5f, new TweenParms().Prop("showingMp", (float)mpValue).Delay(2.1f).OnComplete(()=>{
                CloseContent();
            }));
        }else{
            energyVolume.sizeDelta = new Vector2(Mathf.Lerp(8f, 252f, mpValue / (float)mpMaxValue), 35f);
            energyText.text = string.Format("{0}/{1}", mpValue, mpMaxValue);
        
            // Only the path without the effect resets the buttons; SetBtnsStatus leaves Feed shown
            // and Use hidden.
            SetBtnsStatus();
        }
    }
    void SetBtnsStatus(){
        btnUse.SetActive(false);
        btnFeed.SetActive(true);
    }
    public static Transform GetOptionByID(int id){
        if(skillSelector == null) return null;
        // Only active children are checked, so pooled buttons that are hidden never match. Returns
        // null when there is no instance or no match.
        UISkillPet[] options = skillSelector.petSocket.GetComponentsInChildren<UISkillPet>();
        foreach(UISkillPet option in options){
            if(option.gameObject.activeInHierarchy && option.id == id){
                return option.transform;
            }
        }
        return null;
    }
}
