/*
 * Builds the profile screen: stats, ranks, map and mine shell levels, the pet collection and a
 * head picture picker. Initialize instantiates the prefab once into the static root and fetches
 * profile/get into the static jsonData. show then opens the popup and sets refreshData, and the
 * next Update calls DataHandler, which collects display values into a Hashtable and broadcasts it
 * as updateData. clickDelegate handles clicks from child items. A Logout event clears root, popup
 * and the refresh flag, so the next Initialize builds everything again. show reads popup and root,
 * so Initialize must have finished first.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIProfile : MonoBehaviour
{
    /// <summary>
    /// This field is static so the static show and AutoHide can reach it. Initialize sets it and
    /// OnLogout clears it.
    /// </summary>
    private static Popup popup;
    /// <summary>
    /// show sets this flag and Update clears it, so DataHandler runs once per show, in a frame
    /// after the popup has started opening.
    /// </summary>
    private static bool refreshData = false;

    public Image[] pets;

    GameObject itemPrefab;
    public GameObject _EditHead;
    public GameObject _BottomContainer;
    public RectTransform _StatisticTag;
    public RectTransform _StaticsContainer;

    public HeadImage HeadImage;

    static GameAssetRequest requestItem;
    HeadImage HeadItem;

    /// <summary>
    /// Holds the profile/get response from Initialize. It is fetched only when root is built, so
    /// later shows reuse the same ranks and pets until a logout clears root.
    /// </summary>
    static LitJson.JsonData jsonData;

    public Button _EditButton;


    static GameObject root = null;
    static GameAssetRequest request;

    /// <summary>
    /// Set at the end of initHeads. ShowEditHead does nothing until it is true, and initHeads will
    /// not build the list a second time.
    /// </summary>
    bool headsInited;

    static void OnLogout(object o)
    {
        // The handler removes itself from the event as it runs.
        EventCenter.RemoveListener("Logout", new UnityEngine.Events.UnityAction<object>(OnLogout));

        root = null;
        popup = null;
        refreshData = false;
    }

    void Awake()
    {
        // Each instance registers OnLogout in Awake, and OnDestroy removes it again.
        EventCenter.AddListener("Logout", new UnityEngine.Events.UnityAction<object>(OnLogout));
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (refreshData)
        {
            refreshData = false;
            DataHandler();
        }
    }

    public static IEnumerator Initialize()
    {
        // Only the first call after startup or after a logout loads the prefab and requests
        // profile data; any later call finishes at once.
        if (root == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Profile/UI_Profile");
            yield return request;

            GameObject prefab = request.asset as GameObject;
            root = GameObject.Instantiate(prefab);
            root.name = "UI_Profile";

            popup = root.GetComponent<Popup>();

            HTTPOperation operation = HTTP.Submit("profile/get", null);
            yield return operation;
            jsonData = operation.GetJsonData();
        }
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("Logout", new UnityEngine.Events.UnityAction<object>(OnLogout));
        if (requestItem != null)
        {
            requestItem.Unload();
        }
        request.Unload();
    }

    public static void show()
    {
        CoroutineProxy.Start(popup.Show(true));
        refreshData = true;
        BackInfo info = new BackInfo(root.name);
        // The close callback is hide on the UIProfile of root, so closing by that route also swaps
        // the edit-head view back out.
        info.close = new UnityEngine.Events.UnityAction(root.GetComponent<UIProfile>().hide);
        EventCenter.Invoke("WindowChange", info);
    }

    public void hide()
    {
        // AutoHide closes the popup and sends CloseWindow. The edit-head view is then swapped
        // back, so the next open starts on the stats view.
        AutoHide();

        if (isEditHeadShow)
        {
            _BottomContainer.SetActive(true);
            _EditHead.SetActive(false);
            isEditHeadShow = !isEditHeadShow;
        }
    }

    public static void AutoHide()
    {
        CoroutineProxy.Start(popup.Hide(true));

        BackInfo info = new BackInfo(root.name);
        EventCenter.Invoke("CloseWindow", info);
    }

    void DataHandler()
    {
        Hashtable ht = new Hashtable();
        ht["name"] = Utils.ShortenNick(Global.userData.nick) + " (UID:" + Global.userData.uid + ")";
        ht["diamond"] = Global.userData.diamond;
        ht["level"] = Global.userData.stars;
        ht["tili"] = Global.wheelData.energy;
        ht["money"] = Utils.FormatNum(Global.userData.money);
        ht["fish"] = Global.userData.fishCount;
		ht["heart"] = Global.userData.heart;
        ht["shell"] = Global.userData.shell;
		ht["summon"] = Global.userData.summon;
        ht["wantedCount"] = Global.userData.wantedCount;

        string dayFormat = Language.GetText("Map.DailyMoneyForm");
        // Keeps the text from the first '/' onward of the localized daily money format; a format
        // such as "{0}/day" gives "/day".
        string text = dayFormat.Substring(dayFormat.IndexOf('/'));
        ht["dayPer"] = text;

        Sprite shield = UIMain.shields[0];
        Sprite shield2 = UIMain.shields[1];
        // Each of the three shield slots shows shields[0] while the shield count is above its
        // index, otherwise shields[1]. A count of 2 gives shields[0], shields[0], shields[1].
        int count = Global.islandData.shield;
        ht["dun1"] = count > 0 ? shield : shield2;
        ht["dun2"] = count > 1 ? shield : shield2;
        ht["dun3"] = count > 2 ? shield : shield2;
        ht["dun1_display"] = true;
        ht["dun2_display"] = true;
        ht["dun3_display"] = true;

        #region 统计
        ht.Add("totalGet", Utils.FormatNum(Global.tj.fireGet + Global.tj.stealGet));

        ht.Add("damageTimes", Global.tj.damageTimes);
        ht.Add("destroyTimes", Global.tj.destroyTimes);

        ht.Add("fireTimes", Global.tj.fireTimes);
        ht.Add("fireGet", Utils.FormatNum(Global.tj.fireGet));
        // Blocked attacks are derived, not stored: 10 fires with 3 destroys and 4 damages give 3.
        ht.Add("blockTimes", Global.tj.fireTimes - Global.tj.destroyTimes - Global.tj.damageTimes);

        ht.Add("stealSucTimes", Global.tj.stealSucTimes);
        ht.Add("stealFailTimes", Global.tj.stealFailTimes);
        ht.Add("stealTimes", Global.tj.stealTimes);
        ht.Add("stealGet", Utils.FormatNum(Global.tj.stealGet));

        ht.Add("damagedTimes", Global.tj.damagedTimes);
        ht.Add("destroyedTimes", Global.tj.destroyedTimes);
        ht.Add("defensedTimes", Global.tj.defensedTimes);
        ht.Add("StoledTimes", Global.tj.StoledTimes);

        // FBConnected is true for any account that is not a guest.
        ht.Add("FBConnected", !Global.isGuest);
        #endregion 统计

        List<int> obtainCards = new List<int>();
        // Ranks, map and mine shell data and pets come only from a response with ret 0. A missing
        // ret defaults to int.MinValue and takes the else branch, which shows placeholder ranks
        // and zeros.
        if (JsonUtils.GetInt(jsonData, "ret", int.MinValue) == 0)
        {
            LitJson.JsonData rankJson = JsonUtils.GetJson(jsonData, "rank");
            LitJson.JsonData bigMapJson = JsonUtils.GetJson(jsonData, "bigMap");
            LitJson.JsonData mineShellJson = JsonUtils.GetJson(jsonData, "mineshell");
            LitJson.JsonData[] petJson = JsonUtils.GetArray(jsonData, "pet");

            int rank_world = JsonUtils.GetInt(rankJson, "world", 0);
            ht.Add("worldRank", Language.GetText("UI.info.world") + GetRank(rank_world));
            int rank_local = JsonUtils.GetInt(rankJson, "local", 0);
            ht.Add("localRank", Language.GetText("UI.info.local") + GetRank(rank_local));
            int rank_friend = JsonUtils.GetInt(rankJson, "friend", 0);
            ht.Add("friendRank", Language.GetText("UI.info.friend") + GetRank(rank_friend));

            ht.Add("bigMapLevel", JsonUtils.GetInt(bigMapJson, "cur", 0) + "/" + JsonUtils.GetInt(bigMapJson, "max", 0));
            ht.Add("bigMapProduct", JsonUtils.GetInt(bigMapJson, "product", 0));
            ht.Add("mineShellLevel", JsonUtils.GetInt(mineShellJson, "cur", 0) + "/" + JsonUtils.GetInt(mineShellJson, "max", 0));
            ht.Add("mineShellProduct", JsonUtils.GetInt(mineShellJson, "product", 0));


            // Collects the distinct pet ids the player owns.
            foreach (LitJson.JsonData pet in petJson)
            {
                int petId = JsonUtils.GetInt(pet, "petId", 0);
                if (!obtainCards.Contains(petId))
                {
                    obtainCards.Add(petId);
                }
            }

            // Pets in Pet.datas key order fill the pets images by index. Owned pets show their
            // icon from wantedAndPetIcon, and the rest show the lock sprite.
            List<int> keys = new List<int>(Pet.datas.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                int currentPet = keys[i];
                pets[i].gameObject.SetActive(true);
                if (obtainCards.Contains(currentPet))
                {
                    pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[currentPet];
                }
                else
                {
                    pets[i].sprite = petHeadlock;
                }
            }
        }
        else
        {
            ht.Add("worldRank", Language.GetText("UI.info.world") + GetRank(-1));
            ht.Add("localRank", Language.GetText("UI.info.local") + GetRank(-1));
            ht.Add("friendRank", Language.GetText("UI.info.friend") + GetRank(-1));

            ht.Add("bigMapLevel", 0);
            ht.Add("bigMapProduct", 0);
            ht.Add("mineShellLevel", 0);
            ht.Add("mineShellProduct", 0);
        }

        gameObject.SetActive(true);
        // The object is activated first, then updateData is broadcast to it and its children.
        gameObject.BroadcastMessage("updateData", ht);
        HeadImage.SetHead(Global.userData.head, Global.userData.headUrl);
        // When friends are disabled, the edit button is hidden and the statistics container's top
        // edge is moved 30 units down. Non-guests also lose the edit button. Only guests get the
        // head list built by initHeads.
        if (!Config.FriendEnabled)
        {
            _EditButton.gameObject.SetActive(false);
            _StaticsContainer.offsetMax = new Vector3(0.0f, -30.0f);
        }
        else if (!Global.isGuest)
        {
            _EditButton.gameObject.SetActive(false);
        }
        else
        {
            CoroutineProxy.Start(initHeads());
        }

        headBG.sprite = Global.userData.vipStatus == 0 ? headBGVIP : headBGNormal;
        vipName.SetVIPStatus(Global.userData.vipStatus);
    }

    string GetRank(int rank)
    {
        string text = string.Empty;
        // Both -1 and any rank above 1000 show the same TopGlobal1 text; any other value, 0
        // included, is shown as the number.
        if (rank == -1)
        {
            text = Language.GetText("Leaderboard.TopGlobal1");
        }
        else if (rank > 1000)
        {
            text = Language.GetText("Leaderboard.TopGlobal1");
        }
        else
        {
            text = rank.ToString();
        }

        return text;
    }

    public void ConnectFB()
    {
        EventCenter.Invoke("BindAccount", 1);
    }

    void clickDelegate(Hashtable ht)
    {
        // Messages lacking either type or targetName are ignored.
        if (ht.ContainsKey("type") && ht.ContainsKey("targetName"))
        {
            string type = (string)ht["type"];
            string targetName = (string)ht["targetName"];
            if (type == "profile")
            {
                switch (targetName)
                {
                    case "Buy":
                        StartCoroutine(Buy());
                        break;
                    case "h":
                        // Head items are named by their head id in initHeads, so the id is parsed
                        // from the name of the clicked target's parent.
                        int id = Convert.ToInt32(((GameObject)ht["target"]).transform.parent.name);
                        WWWForm wb = new WWWForm();

                        wb.AddField("cur_pic", id);
                        // The head image, Global.userData.head and the selection marks all change
                        // before the server replies. The callback sets head again only when ret is
                        // 0.
                        this.HeadImage.SetHead(id, Global.userData.headUrl);

                        Global.userData.head = id;
                        // selected_display is cleared on every item under _EditHead and then set
                        // on the item at Edit/Wrapper/ plus the id.
                        _EditHead.BroadcastMessage("updateData", Utils.Hash("selected_display", false));
                        GameObject Head = _EditHead.transform.FindChild("Edit/Wrapper/" + id).gameObject;
                        Head.BroadcastMessage("updateData", Utils.Hash("selected_display", true));


                        HTTP.Submit("userinfo/update", wb, ret =>
                        {
                            if (JsonUtils.GetInt(ret, "ret", int.MinValue) == 0)
                            {
                                Global.userData.head = id;
                            }
                        });
                        break;
                }
            }
            else if (type == "HeadEvt")
            {
                WWWForm wb = new WWWForm();

                wb.AddField("cur_pic", targetName);
                // targetName is sent as cur_pic. When ret is 0, the head path is broadcast and
                // targetName is stored as the head id, so it must parse as an int.
                HTTP.Submit("userinfo/update", wb, ret =>
                {
                    if ((int)ret["ret"] == 0)
                    {
                        Hashtable http = new Hashtable();
                        http["head"] = "head/" + targetName;
                        BroadcastMessage("updateData", http);
                        Global.userData.head = Convert.ToInt32(targetName);
                    }
                });
            }
        }
    }

    IEnumerator Buy()
    {
        hide();
        // Waits 0.5 seconds after hiding before opening the shop spin tab.
        yield return new WaitForSeconds(0.5f);
        UIShop.ShowSpinTab();
    }

    IEnumerator initHeads()
    {
        if (headsInited)
        {
            yield break;
        }

        Transform headContainer = _EditHead.transform.FindChild("Edit/Wrapper");
        // Heads 1 through Config.HeadCount are created, with head "0" added first for non-guests.
        // That head is rounded and marked selected when the current head is 0.
        int i = 1;
        int r = Config.HeadCount;
        Hashtable ht = new Hashtable();

        requestItem = GameAssets.LoadAsync<GameObject>("Profile/UI_Profile_Item");
        yield return requestItem;

        itemPrefab = requestItem.asset as GameObject;

        if (!Global.isGuest)
        {
            ht["selected_display"] = Global.userData.head == 0;
            GameObject defaultHead = GameObject.Instantiate(itemPrefab);
            defaultHead.name = "0";
            ImgUtils util = defaultHead.GetComponent<ImgUtils>();
            util.round = true;
            defaultHead.BroadcastMessage("updateData", ht);
            defaultHead.transform.SetParent(headContainer, false);
        }

        while (i <= r)
        {
            ht["selected_display"] = Global.userData.head == i;
            GameObject game = GameObject.Instantiate(itemPrefab);
            game.name = i.ToString();
            game.transform.SetParent(headContainer, false);

            HeadItem = game.GetComponentInChildren<HeadImage>();
            HeadItem.SetHead(i, Global.userData.headUrl);

            // Yields after each head, so one item is created per frame.
            yield return 0;

            i++;
        }

        // The container height fits rows of four items at 105 units per row: 9 items give
        // ceil(9/4) = 3 rows, so 315.
        int widgetNum = !Global.isGuest ? r + 1 : r;

        RectTransform headContainerRect = headContainer.GetComponent<RectTransform>();
        Vector2 size = headContainerRect.sizeDelta;
        size.y = 105 * Mathf.CeilToInt((float)widgetNum / 4);
        headContainerRect.sizeDelta = size;

        headsInited = true;
    }

    bool isEditHeadShow = false;

    [SerializeField]
    private Sprite headBGNormal;
    [SerializeField]
    private Sprite headBGVIP;

    [SerializeField]
    private Sprite petHeadlock;


    [SerializeField]
    private Image headBG;
    [SerializeField]
    private VIPName vipName;

    public void ShowEditHead()
    {
        if (!headsInited)
        {
            return;
        }

        // Each call toggles between the edit-head view and the bottom container. The view being
        // shown fades from alpha 0 to 1 over 0.5 seconds, and the edit button is enabled when the
        // fade completes.
        isEditHeadShow = !isEditHeadShow;

        CanvasGroup editTo = _EditHead.GetComponent<CanvasGroup>();
        CanvasGroup editFrom = _BottomContainer.GetComponent<CanvasGroup>();

        if (isEditHeadShow)
        {
            _BottomContainer.SetActive(false);
            _EditHead.SetActive(true);

            editTo.alpha = 0.0f;
            Holoville.HOTween.HOTween.To(editTo, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).OnComplete(delegate(Holoville.HOTween.TweenEvent p_callbackData)
            {
                _EditButton.enabled = true;
            }));
        }
        else
        {
            _EditHead.SetActive(false);
            _BottomContainer.SetActive(true);

            editFrom.alpha = 0.0f;
            Holoville.HOTween.HOTween.To(editFrom, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 1).OnComplete(delegate(Holoville.HOTween.TweenEvent p_callbackData)
            {
                _EditButton.enabled = true;
            }));
        }
    }

    public void InviteFriends()
    {
        StartCoroutine(_InviteFriends());
    }

    IEnumerator _InviteFriends()
    {
        // Hides the profile, waits 0.5 seconds, then routes to the friends screen.
        hide();
        yield return new WaitForSeconds(0.5f);
        FriendsController.GetInstance().Route();
    }

    static Dictionary<string, int> amm;

	public void HideOnVIP()
	{
		hide ();
	}
}
