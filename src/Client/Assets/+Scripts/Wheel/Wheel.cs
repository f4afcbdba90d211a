/*
 * Runs the prize wheel, with one instance built by the static Initialize coroutine. ChangeWheel
 * fills that instance with the current island's decoration, wheel texture and button texture from
 * an asset bundle that is already loaded. PlayWheel starts the rotation and, at the same time, a
 * server request whose reward index is passed to wheelRotate.HttpRequest. RotateFinished then
 * turns that index into a prize effect on wheelEffect. The rest reacts to EventCenter messages
 * subscribed in OnEnable, such as camera changes, cash king updates, visibility and activity
 * toggles. The static playing flag is set in PlayWheel and cleared here only by RotateFinished
 * when there is no reward.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Wheel : MonoBehaviour {
    /// <summary>
    /// Instance created by Initialize; OnLogout only clears this reference, so the next Initialize
    /// instantiates a new prefab without destroying the old object here.
    /// </summary>
    private static Wheel mInstance;
    /// <summary>
    /// Keeps the requests of the newbie guide assets; InitNewbieguideEffect loads them only while
    /// this list is empty, so each instance creates the guide effects at most once.
    /// </summary>
    private List<GameAssetRequest> newbieguideEffectRequest = new List<GameAssetRequest>();

    public WheelRotate wheelRotate;
    public WheelEffect wheelEffect;
    public WheelButton wheelButton;
    public Transform wheelBody;
    public Transform buttonContainer;
    public Transform pointer;
    public Transform underPanel;
    public Transform energyPanel;
    public Transform buttonBase;
    public Transform cashKingPanel;
    public Transform rotate;
    public Animator[] animatorsForNewbieGuide;
    public GameObject showNewbieGuideWheelEffect;
    public GameObject staticDecoration;
    public GameObject leftDecoration;
    public GameObject rightDecoration;
    public GameObject rotatebodyCanvas;
    public GameObject canvas;
    /// <summary>
    /// 1-based index into wheelData.items taken from the server; -1 marks a failed request or a pet
    /// reward, and RotateFinished plays a prize only when this is above zero.
    /// </summary>
    int rewardIndex = -1;
    GameObject decoration;
    /// <summary>
    /// Data block of the last "fire" result, handed to the prize effect as attackData.
    /// </summary>
    JsonData attackData;
    WheelData wheelData;
    /// <summary>
    /// Three steal targets, allocated in Awake and refilled by PlayRequest from stealTarget on a
    /// "steal" result.
    /// </summary>
    IslandData[] islandDatas;
    /// <summary>
    /// Energy reported by the last "tili" spin result, sent to the prize effect as energy.
    /// </summary>
    int mEnergy;
    /// <summary>
    /// Set when a cash king change arrives without animation; the animated update then runs on the
    /// next switch to CameraStatus.Play.
    /// </summary>
    bool needUpdateCashKing;
    Vector3 buttonShowPosition;
    Vector3 buttonHidePosition;
    /// <summary>
    /// Backing field of the active property; the wheel starts active.
    /// </summary>
    bool mWheelActive = true;
    public static bool playing = false;

    /// <summary>
    /// Flips on every failed request, so NetUtils.BadNetwork runs only on every second failure.
    /// </summary>
    bool isShowNoInternet;
    public static Dictionary<string, int> anf;

    /// <summary>
    /// Reads the shared wheel data and pre-allocates the steal targets so PlayRequest can parse
    /// into them. It records the button's resting position and a hidden position 5 units lower; for
    /// example, a resting y of 2 gives a hidden y of -3.
    /// </summary>
    void Awake() {
        wheelData = Global.wheelData;
        islandDatas = new IslandData[3];
        for (int i = 0; i < 3; i++) {
            islandDatas[i] = new IslandData();
        }
        buttonShowPosition = buttonContainer.localPosition;
        buttonHidePosition = buttonShowPosition;
        buttonHidePosition.y -= 5;
    }

    /// <summary>
    /// Each listener added here is removed in OnDisable, so a disabled wheel ignores all these
    /// events.
    /// </summary>
    void OnEnable() {
        EventCenter.AddListener("GameStart", OnGameStart);
        EventCenter.AddListener("CameraStatus", OnCameraChange);
        EventCenter.AddListener("NewIsland", OnNewIsland);
        EventCenter.AddListener("NewIslandEnergy", OnNewIslandEnergy);
        EventCenter.AddListener("CashKingChange", OnCashKingChange);
        EventCenter.AddListener("UpdateCashKing", UpdateCashKingHandler);
        EventCenter.AddListener("WheelBodyVisible", OnWheelBodyVisible);
        EventCenter.AddListener("WheelActive", OnWheelActive);
        EventCenter.AddListener("WheelButtonAnimation", OnButtonAnimation);
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("ActiveNewbieGuideWheel", ActiveNewbieGuideWheel);
    }

    void OnDisable() {
        EventCenter.RemoveListener("GameStart", OnGameStart);
        EventCenter.RemoveListener("NewIsland", OnNewIsland);
        EventCenter.RemoveListener("NewIslandEnergy", OnNewIslandEnergy);
        EventCenter.RemoveListener("CameraStatus", OnCameraChange);
        EventCenter.RemoveListener("CashKingChange", OnCashKingChange);
        EventCenter.RemoveListener("UpdateCashKing", UpdateCashKingHandler);
        EventCenter.RemoveListener("WheelBodyVisible", OnWheelBodyVisible);
        EventCenter.RemoveListener("WheelActive", OnWheelActive);
        EventCenter.RemoveListener("WheelButtonAnimation", OnButtonAnimation);
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("ActiveNewbieGuideWheel", ActiveNewbieGuideWheel);
    }

    void OnLogout(object args) {
        mInstance = null;
    }

    /// <summary>
    /// args must be a bool. true runs the animated cash king update at once; false defers it until
    /// the camera next reaches Play.
    /// </summary>
    void OnCashKingChange(object args) {
        bool isPlay = (bool)args;
        if (isPlay) {
            needUpdateCashKing = false;
            StartCoroutine(UpdateCashKingWithAni());
        } else {
            needUpdateCashKing = true;
        }
    }

    /// <summary>
    /// Toggles every animator in the array and the guide effect root together. Slots 5 to 7 are
    /// filled by InitNewbieguideEffect, so the array needs at least eight entries.
    /// </summary>
    void ActiveNewbieGuideWheel(object args) {
        bool value = (bool)args;
        for(int i=0;i<animatorsForNewbieGuide .Length;++i){
            animatorsForNewbieGuide [i].enabled = value;
        }
        showNewbieGuideWheelEffect.SetActive (value);
    }

    void OnCameraChange(object s) {
        // The event carries the status boxed as an int, so it is unboxed before the enum cast.
        CameraStatus status = (CameraStatus)(int)s;
        if (status == CameraStatus.Play) {
            if (needUpdateCashKing) {
                needUpdateCashKing = false;
                StartCoroutine(UpdateCashKingWithAni());
            }
        }
    }

    void UpdateCashKingHandler(object o) {
        StartCoroutine(UpdateCashKingWithAni());
    }

    /// <summary>
    /// Builds a "tili" effect request from server data. Money falls back to the user's current
    /// money when absent, and next_reward supplies the pending energy and money shown by the
    /// effect.
    /// </summary>
    void OnNewIslandEnergy(object args) {
        JsonData rdata = (JsonData)args;
        JsonData nextReward = JsonUtils.GetJson(rdata, "next_reward");
        Hashtable hash = new Hashtable();
        hash["stype"] = "tili";
        hash["newIslandEnergy"] = true;
        hash["energy"] = JsonUtils.GetInt(rdata,"tili", 0);
        hash["totalMoney"] = JsonUtils.GetLong(rdata,"money",Global.userData.money);
        hash["tmpEnergy"] = JsonUtils.GetInt(nextReward, "tili", 0);
        hash["tmpMoney"] = JsonUtils.GetLong(nextReward, "money");
        hash["showRate"] = JsonUtils.GetBool(rdata, "ismark", false);
        wheelEffect.PlayEffect(hash);
    }

    /// <summary>
    /// Creates the wheel only once but always reloads its island art, so a second call just
    /// refreshes the existing instance.
    /// </summary>
    public static IEnumerator Initialize() {
        if (mInstance == null) {
            GameObject go = GameObject.Instantiate(Global.assets.wheelPrefab) as GameObject;
            go.name = "Wheel";
            mInstance = go.GetComponent<Wheel>();
        }
        yield return mInstance.ChangeWheel();
    }

    /// <summary>
    /// Expects the island's wheel bundle to be loaded already, and loads Decoration, Texture and
    /// Button in that order. The decoration is created first so SetWheelTexture can also texture
    /// it. While the guide step is nonzero and below Attack, guide effects are loaded and
    /// ChangeWheelForNewBieGuide gets false; otherwise it gets true, except when called for a new
    /// island.
    /// </summary>
    IEnumerator ChangeWheel (bool isNewIsland = false) {
        int islandId = Global.islandData.islandId;
        string assetBundleName = AssetBundleManager.islandAssets[islandId].wheelAssetBundle;
        AssetBundle bundle = AssetBundleManager.GetLoaded(assetBundleName);
        AssetBundleRequest request = bundle.LoadAssetAsync("Decoration");
        yield return request;
        GameObject prefab = request.asset as GameObject;
        // The previous decoration is destroyed first so only one stays under wheelBody after an
        // island change.
        if (decoration != null) GameObject.Destroy(decoration);
        decoration = GameObject.Instantiate(prefab) as GameObject;
        decoration.name = "Decoration";
        decoration.transform.SetParent(wheelBody, false);
        if (Global.userData.guide != 0 && Global.userData.guide < GuideStep.Attack) {
            leftDecoration.gameObject.SetActive(true);
            rightDecoration.gameObject.SetActive(true);
            yield return InitNewbieguideEffect ();
            EventCenter.Invoke("ChangeWheelForNewBieGuide", false);
        } else if(isNewIsland==false){
            EventCenter.Invoke("ChangeWheelForNewBieGuide", true);
        }

        request = bundle.LoadAssetAsync("Texture");
        yield return request;
        SetWheelTexture(request.asset as Texture);

        request = bundle.LoadAssetAsync("Button");
        yield return request;
        SetButtonTexture(request.asset as Texture);

        // Turns the wheel to the angle of wheelData.changedItemIndex before the cash king display
        // is refreshed.
        wheelRotate.transform.localEulerAngles = new Vector3(0, 0, wheelRotate.GetAngle(wheelData.changedItemIndex));

        UpdateCashKing();
    }

    /// <summary>
    /// Loads each guide asset in turn, keeping its request in the list so the last element is
    /// always the one just added. The instances are parented to the effect root, under panel,
    /// energy panel, pointer and side decorations. The Pointer, LeftDecoration and RightDecoration
    /// animators go into slots 5, 6 and 7 so ActiveNewbieGuideWheel toggles them too.
    /// </summary>
    IEnumerator InitNewbieguideEffect(){
        if (newbieguideEffectRequest.Count == 0) {
            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/NewbieguideEffect"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            GameObject go = GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject);
            go.transform.SetParent (showNewbieGuideWheelEffect.transform, false);

            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/UnderPanel"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            (GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject) as GameObject).transform.SetParent (underPanel, false);
            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/EnergyPanel"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            (GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject) as GameObject).transform.SetParent (energyPanel, false);

            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/Pointer"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            go = GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject);
            go.transform.SetParent (pointer, false);
            animatorsForNewbieGuide [5] = go.transform.GetComponent<Animator> ();
            
            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/LeftDecoration"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            go = GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject);
            go.transform.SetParent (leftDecoration.transform, false);
            animatorsForNewbieGuide [6] = go.transform.GetComponent<Animator> ();

            newbieguideEffectRequest.Add (GameAssets.LoadAsync<GameObject> ("WheelEffect/WheelNewbieguide/RightDecoration"));
            yield return newbieguideEffectRequest [newbieguideEffectRequest.Count - 1];
            go = GameObject.Instantiate (newbieguideEffectRequest [newbieguideEffectRequest.Count - 1].asset as GameObject);
            go.transform.SetParent (rightDecoration.transform, false);
            animatorsForNewbieGuide [7] = go.transform.GetComponent<Animator> ();
        }
    } 


    /// <summary>
    /// Writes the texture into the material returned by GetSharedMaterial on each wheel part. The
    /// decoration is set only once ChangeWheel has created it, and the optional parts only when
    /// assigned and themselves active.
    /// </summary>
    void SetWheelTexture(Texture texture) {
        Material mat;
        mat = cashKingPanel.GetComponent<MeshRenderer>().GetSharedMaterial();
        mat.mainTexture = texture;
        mat = rotate.GetComponent<MeshRenderer>().GetSharedMaterial();
        mat.mainTexture = texture;
        mat = staticDecoration.GetComponent<MeshRenderer>().GetSharedMaterial();
        mat.mainTexture = texture;
        if (decoration != null) {
            mat = decoration.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
        if (underPanel != null && underPanel.gameObject.activeSelf) {
            mat = underPanel.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
        if (energyPanel != null && energyPanel.gameObject.activeSelf) {
            mat = energyPanel.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
        if (pointer != null && pointer.gameObject.activeSelf) {
            mat = pointer.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
        if (leftDecoration != null && leftDecoration.activeSelf) {
            mat = leftDecoration.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
        if (rightDecoration != null && rightDecoration.activeSelf) {
            mat = rightDecoration.GetComponentInChildren<MeshRenderer>().GetSharedMaterial();
            mat.mainTexture = texture;
        }
    }

    void SetButtonTexture(Texture texture) {
        Material mat = buttonBase.GetComponent<MeshRenderer>().GetSharedMaterial();
        mat.mainTexture = texture;
    }
    
    /// <summary>
    /// A null argument counts as hidden. Showing tweens the wheel body and the rotate effect along
    /// x over 0.6 s; hiding moves both at once with no tween. y and z stay as they were.
    /// </summary>
    void OnWheelBodyVisible(object args) {
        bool visible = args != null && (bool)args;
        if (visible) {
            Vector3 position = wheelBody.localPosition;
            position.x = -0.103f;
            HOTween.To(wheelBody, 0.6f, new TweenParms().Prop("localPosition", position));

            Vector3 effectPos = wheelEffect.RotateEffect.transform.localPosition;
            effectPos.x = -0.103f;
            HOTween.To(wheelEffect.RotateEffect.transform, 0.6f, new TweenParms().Prop("localPosition", effectPos));
        } else {
            Vector3 position = wheelBody.localPosition;
            position.x = -6.7f;
            wheelBody.localPosition = position;

            Vector3 effectPos = wheelEffect.RotateEffect.transform.localPosition;
            effectPos.x = -6.7f;
            wheelEffect.RotateEffect.transform.localPosition = effectPos;
        }
    }

    void OnWheelActive(object args) {
        // Goes through the active setter, which does nothing when the value is unchanged.
        active = (bool)args;
    }

    void OnButtonAnimation(object args) {
        bool visible = (bool)args;
        // Any running tween on the container is killed first so a show and a hide never run
        // together.
        HOTween.Kill(buttonContainer);
        if (visible) {
            HOTween.To(buttonContainer, 0.6f, new TweenParms().Prop("localPosition", buttonShowPosition));
        } else {
            HOTween.To(buttonContainer, 0.3f, new TweenParms().Prop("localPosition", buttonHidePosition));
        }
    }
    
    void OnNewIsland(object arg) {
        // Passing true stops ChangeWheel from sending ChangeWheelForNewBieGuide true after an
        // island change outside the guide.
        StartCoroutine(ChangeWheel (true));
    }
    
    void OnGameStart(object arg) {
        UpdateCashKing();
        wheelEffect.SetValueText();
    }
    
    /// <summary>
    /// Sends name, formatted money and head to every updateData receiver on this object and its
    /// children; DontRequireReceiver avoids an error when none exists. The head is "head/" plus
    /// cur_pic when cur_pic is nonzero (cur_pic 3 gives "head/3"), otherwise fbpic.
    /// </summary>
    public void UpdateCashKing(object obj = null) {
        Hashtable args = new Hashtable();
        args["name"] = wheelData.cashKing.name;
        args["money"] = Utils.FormatNum(wheelData.cashKing.money);
        if (wheelData.cashKing.cur_pic != 0) {
            args["head"] = "head/" + wheelData.cashKing.cur_pic;
        } else {
            args["head"] = wheelData.cashKing.fbpic;
        }
        BroadcastMessage("updateData", args, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// After 1 s, the canvas crown drops 145 units and the panel 0.14 units over 0.6 s with
    /// EaseInBack. The new data is applied at the bottom, then both return over 0.8 s with
    /// EaseOutBack, and the sound plays when the canvas is back.
    /// </summary>
    IEnumerator UpdateCashKingWithAni() {
        yield return new WaitForSeconds(1);
        Transform crownTCanvas = transform.FindChild("WheelBody/Canvas/Container/CashKing");
        Vector3 position = crownTCanvas.localPosition;
        position.y -= 145;
        HOTween.To(crownTCanvas, 0.6f, new TweenParms().Prop("localPosition", position).Ease (EaseType.EaseInBack).OnComplete(delegate(TweenEvent p_callbackData) {
            UpdateCashKing();
            // position is captured by the delegate, so adding 145 back restores the start: y 100
            // goes to -45 and then back to 100.
            position.y += 145;
            StartCoroutine(PlayUpdateCashKingAniEffect ());
            HOTween.To(crownTCanvas, 0.8f, new TweenParms().Prop("localPosition", position).Ease (EaseType.EaseOutBack).OnComplete(delegate (TweenEvent callbackData){
                AudioPlayer.Play("CashKingBarChange.mp3");
            }));
        }));

        Transform crownT = cashKingPanel;
        Vector3 crownPosition = crownT.localPosition;
        crownPosition.y -= 0.14f;
        HOTween.To(crownT, 0.6f, new TweenParms().Prop("localPosition", crownPosition).Ease (EaseType.EaseInBack).OnComplete(delegate(TweenEvent p_callbackData) {
            crownPosition.y += 0.14f;
            HOTween.To(crownT, 0.8f, new TweenParms().Prop("localPosition", crownPosition).Ease (EaseType.EaseOutBack));
        }));
    }

    /// <summary>
    /// Shows the change effect for 2 s and then hides it again.
    /// </summary>
    IEnumerator PlayUpdateCashKingAniEffect(){
        GameObject cashKingEffect = transform.FindChild("Effect/CashkingChange").gameObject;
        cashKingEffect.SetActive(true);
        yield return new WaitForSeconds(2);
        cashKingEffect.SetActive(false);
    }

    /// <summary>
    /// The rotation starts at once while the request is still pending. When
    /// wheelData.needReqeuestReward is set, the pet reward endpoint is tried before a normal spin.
    /// </summary>
    public void PlayWheel() {
        playing = true;
        if (wheelData.needReqeuestReward) {
            StartCoroutine(WheelReward());
        } else {
            StartCoroutine(PlayRequest());
        }
        wheelRotate.Play();
        NewbieGuide.InvokeEvent(GuideEvent.WheelRotating, new object[]{true});
    }

    /// <summary>
    /// Broadcasts NotEnoughtEffect to this object and its children.
    /// </summary>
    public void EnergyNotEnough() {
        BroadcastMessage("NotEnoughtEffect");
    }

    /// <summary>
    /// With a reward it ends the guide's rotating state and plays the prize, leaving playing set;
    /// otherwise it only clears playing.
    /// </summary>
    void RotateFinished() {
        if (rewardIndex > 0) {
            NewbieGuide.InvokeEvent(GuideEvent.WheelRotating, new object[]{false});
            _PrizeAni();
        } else {
            playing = false;
        }
    }

    /// <summary>
    /// rewardIndex is 1-based, so rewardIndex 3 reads items[2]. steal, fire and tili add their own
    /// payload to the common fields.
    /// </summary>
    void _PrizeAni() {
        Hashtable args = new Hashtable();
        string type = wheelData.items[rewardIndex - 1].type;
        long value = wheelData.items[rewardIndex - 1].value;
        int itemID = wheelData.items[rewardIndex - 1].id;
        args["rewardIndex"] = rewardIndex;
        args["stype"] = type;
        args["energy"] = mEnergy;
        args["typeId"] = itemID;
        args["value"] = value;
        switch (type) {
        case "steal":
            args["islandDatas"] = islandDatas;
            break;
        case "fire":
            args["attackData"] = attackData;
            break;
        case "tili":
            args["tmpEnergy"] = (int)value;
            break;
        }
        wheelEffect.PlayEffect(args);
    }

    /// <summary>
    /// stype is ignored; any finished prize triggers an energy check.
    /// </summary>
    void PrizeAniFinished(string stype) {
        ShortCutManager.CheckEnergy();
    }

    /// <summary>
    /// A ret of 0 is success; a missing ret reads as int.MinValue and counts as failure. special,
    /// passed to wheelRotate, is true for fire, steal, shield and tili results and false for money,
    /// starMutiple and any other type.
    /// </summary>
    IEnumerator PlayRequest() {
        HTTPOperation operation = HTTP.Submit("zhuanpan/play/");
        yield return operation;
        JsonData json = operation.GetJsonData(); 
        bool special = false;
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
            wheelData.NotifyUseEnergy();
            OnlineData.needTili--;
            
            JsonData retD = JsonUtils.GetJson(json, "data");
            PetGuide.needPetGuide = JsonUtils.GetInt(retD, "guideTag", 0) == 1;
            wheelData.nextEnergyTime = JsonUtils.GetInt(retD, "time", wheelData.nextEnergyTime);
            EventCenter.Invoke("SpinTheWheel", null);
            rewardIndex = JsonUtils.GetInt(retD, "rewardId", 0);
            string stype = wheelData.items[rewardIndex - 1].type;
            int tili = JsonUtils.GetInt(retD, "tili", 0);
            switch (stype) {
            case "fire":
                EventCenter.Invoke("AttackInitialize", null);
                attackData = retD;
                special = true;
                break;
            case "steal":
                EventCenter.Invoke("StealInitialize", null);
                // stealTarget must hold at least three entries, one for each preallocated target.
                for (int i = 0; i < 3; i++) {
                    islandDatas[i].Parse(retD["stealTarget"][i]);
                }
                special = true;
                break;
            case "money":
            case "starMutiple":
                Global.userData.__money = JsonUtils.GetLong(retD, "money", 0);
                break;
            case "shield":
                special = true;
                Global.islandData.shield = JsonUtils.GetInt(retD, "shield", 0);
                Global.islandData.preShield = JsonUtils.GetInt(retD, "preShield", 0);
                if (retD.Keys.Contains("fullShield")) {
                    wheelData.energy = JsonUtils.GetInt(retD, "tili", wheelData.energy);
                }
                break;
            case "tili":
                special = true;
                mEnergy = tili;
                break;
            }
            // The server's tili is pushed as AddEnergy for every type except tili, and except
            // shield when fullShield is 1.
            if (stype != "tili") {
                if(!(stype == "shield" && JsonUtils.GetInt(retD, "fullShield", 0)==1)){
                    EventCenter.Invoke("AddEnergy", Utils.Hash("energy", tili));
                }
            }
            // A tili of 0 raises NoEnergy; a tili of 10 or less outside the guide also triggers
            // the recall-friends prompt.
            if(tili == 0) {
                EventCenter.Invoke("NoEnergy");
                EventCenter.Invoke("UpdateNoticeNum");
            }
            if(tili <= 10 && Global.userData.guide == 0) {
				FriendsController.GetInstance().IsNoTiliTrigger = true;
                EventCenter.Invoke("UpdateNoticeNum");
                UIRecallFriends.OnLackEnergy();
            }

            if(tili < wheelData.maxEnergy && MyFriendsMgr.instance.spinCanClaimNum > 0){
                EventCenter.Invoke("ActivitiesUpdate",Utils.Hash("id","chat","notice",MyFriendsMgr.instance.needShowRedPoint));
            }
        } else {
            rewardIndex = -1;
        }
        // wheelRotate always gets the result, even -1. On failure the top-level tili from the
        // response is then passed to RequestFailed.
        wheelRotate.HttpRequest(rewardIndex, special);
        if (rewardIndex == -1) {
            int energy = JsonUtils.GetInt(json, "tili", 0);
            yield return RequestFailed(energy);
        }
    }

    /// <summary>
    /// Code 0 grants a pet and keeps Global.locked set through about 3.3 s of effect waits.
    /// rewardIndex is set to -1 so RotateFinished plays no prize. Code 1 falls back to a normal
    /// spin; any other code is handled as a failure.
    /// </summary>
    IEnumerator WheelReward() {
        HTTPOperation operation = HTTP.Submit("zhuanpan/reward/");
        yield return operation;
        JsonData json = operation.GetJsonData();
        int code = JsonUtils.GetInt(json, "ret", int.MinValue);
        if (code == 0) {
            wheelData.NotifyUseEnergy();
            int energy = JsonUtils.GetInt(json, "tili", 0);
            int petId = JsonUtils.GetInt(json, "petId", 0);
            EventCenter.Invoke("AddEnergy", Utils.Hash("energy", energy));
            Global.locked = true;
            WheelRewardEffect rewardEffect = gameObject.AddComponent<WheelRewardEffect>();
            yield return rewardEffect.Initialize();
            yield return UINewPet.Initialize();
            rewardEffect.Play(petId);
            yield return new WaitForSeconds(2.8f);
            rewardIndex = -1;
            wheelRotate.HttpRequest(rewardIndex, true);
            yield return new WaitForSeconds(0.5f);
            Pet.GainPet(petId);
            Global.locked = false;
        } else if (code == 1) {
            yield return PlayRequest();
        } else {
            rewardIndex = -1;
            wheelRotate.HttpRequest(rewardIndex, false);
            yield return RequestFailed();
        }
    }

    /// <summary>
    /// Waits 0.6 s, then shows the bad-network notice only when the flag was already set, so the
    /// first failure is silent and the second shows it. With no energy given, it pushes
    /// wheelData.energy + 1 (4 becomes 5) and plays the energy text animation.
    /// </summary>
    IEnumerator RequestFailed(int energy = 0) {
        yield return new WaitForSeconds(0.6f);
        if (isShowNoInternet) {
            NetUtils.BadNetwork();
        }
        isShowNoInternet = !isShowNoInternet;
        if (energy != 0) {
            EventCenter.Invoke("AddEnergy", Utils.Hash("energy", energy));
        } else {
            EventCenter.Invoke("AddEnergy", Utils.Hash("energy", wheelData.energy + 1));
            yield return wheelEffect.EnergyTextAni();
        }
    }

    /// <summary>
    /// Deactivating moves the wheel 200 units along x and scales it to zero; activating reverses
    /// both. On activation both canvases are switched off and on again, which runs their disable
    /// and enable handlers.
    /// </summary>
    bool active {
        get {
            return mWheelActive;
        }
        set {
            if (mWheelActive == value) {
                return;
            }
            mWheelActive = value;
            Vector3 offset = new Vector3(200, 0, 0);
            transform.position += offset * (mWheelActive?-1:1);
            transform.localScale = mWheelActive ? Vector3.one : Vector3.zero;
            if(mWheelActive){
                rotatebodyCanvas.SetActive(false);
                rotatebodyCanvas.SetActive(true);
                canvas.SetActive(false);
                canvas.SetActive(true);
            }
        }
    }
}
