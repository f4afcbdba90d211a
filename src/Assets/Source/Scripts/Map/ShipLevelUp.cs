/*
 * Runs the ship upgrade panel for the current island. Three UIShipElement entries show each
 * level's state. A purchase posts to "bigMap/buy" and updates money, the fish collection
 * controller and the ship model on the map. Status(bool) fades the CanvasGroup in or out with
 * HOTween and recomputes element states from the island's CurrentlLevel. Each fade completion sets
 * ShipClick.ClickUIFinish back to true, so SetModel must be called before Status. ShipClick does
 * this right after Instantiate, before Start runs. The static isBuying blocks repeat purchases and
 * ShipClick's taps; isHiding is true during a fade-out.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class ShipLevelUp : MonoBehaviour
{
    /// <summary>
    /// Element i stands for ship level i + 1. initData reads islandInfo.Ships[i] for each one, so
    /// Ships needs at least as many entries.
    /// </summary>
    [SerializeField]
    GameObject[] uiShipelements;
    [SerializeField]
    GameObject button, shipLevels, notice;
    public GameObject background;
    Map mMap;
    /// <summary>
    /// Static, so it is shared with ShipClick, which ignores taps while a purchase runs.
    /// </summary>
    public static bool isBuying = false;
    public static bool isHiding = false;
    CanvasGroup cg;
    ShipClick mShipClick;

    enum Level : int
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3
    }

    public Transform LevelZero
    {
        get
        {
            return uiShipelements[0].transform;
        }
    }

    void Awake()
    {

    }

    void Start()
    {
        cg = GetComponent<CanvasGroup>();
        // Starts invisible; Status(false) then deactivates the children when its fade finishes.
        cg.alpha = 0;
        Status(false);
    }

    void OnDestroy()
    {
        for (int i = 0; i < uiShipelements.Length; i++)
        {
            Destroy(uiShipelements[i]);
        }
        uiShipelements = null;
        Destroy(background);
        background = null;
        Destroy(button);
        button = null;
        Destroy(shipLevels);
        shipLevels = null;
        Destroy(notice);
        notice = null;
        Destroy(cg);
        cg = null;
    }
    /// <summary>
    /// 设置船只等级
    /// </summary>
    /// <param name="level"></param>
    void setLevel(Level level)
    {
        switch (level)
        {
            case Level.Zero:
                // On island 1 the first level is shown as freeBuy whatever the money.
                if (MapManager.Instance.mapModel.CurrentIslandNum != 1)
                {
                    if (Global.userData.money >= MapManager.Instance.mapModel.GetMoneyForUpgradeShip(MapManager.Instance.mapModel.CurrentIslandNum))
                    {
                        uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canBuy);
                    }
                    else
                    {
                        uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canNotBuy);
                    }
                }
                else
                {
                    uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.freeBuy);
                }
                uiShipelements[1].GetComponent<UIShipElement>().SetStatus(ChooseStatus.lackOfLevel);
                uiShipelements[2].GetComponent<UIShipElement>().SetStatus(ChooseStatus.lackOfLevel);
                break;
            case Level.One:
                uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                if (Global.userData.money >= MapManager.Instance.mapModel.GetMoneyForUpgradeShip(MapManager.Instance.mapModel.CurrentIslandNum))
                {
                    uiShipelements[1].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canBuy);
                }
                else
                {
                    uiShipelements[1].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canNotBuy);
                }
                uiShipelements[2].GetComponent<UIShipElement>().SetStatus(ChooseStatus.lackOfLevel);
                break;
            case Level.Two:
                uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                uiShipelements[1].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                if (Global.userData.money >= MapManager.Instance.mapModel.GetMoneyForUpgradeShip(MapManager.Instance.mapModel.CurrentIslandNum))
                {
                    uiShipelements[2].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canBuy);
                }
                else
                {
                    uiShipelements[2].GetComponent<UIShipElement>().SetStatus(ChooseStatus.canNotBuy);
                }
                break;
            case Level.Three:
                uiShipelements[0].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                uiShipelements[1].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                uiShipelements[2].GetComponent<UIShipElement>().SetStatus(ChooseStatus.gou);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// 点击建造船只
    /// </summary>
    public void click()
    {
        if (isBuying)
        {
            return;
        }
        isBuying = true;
        if (MapShipGuide.isGuiding && MapManager.Instance.mapshipguide!=null)
        {
            MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
        }
        // Buys the next level, CurrentlLevel + 1. BuyShip rejects levels beyond the element count,
        // such as 4 after level 3.
        StartCoroutine(BuyShip(MapManager.Instance.mapModel.CurrentIslandNum, MapManager.Instance.mapModel.IslandInfos[MapManager.Instance.mapModel.CurrentIslandNum - 1].CurrentlLevel + 1));
    }

    /// <summary>
    /// 返回大地图
    /// </summary>
    public void GoBackToMapByBuy()
    {
        // Hides the panel and unlocks map movement; isBuying is left unchanged.
        if (isBuying)
        {
            Status(false);
            MapManager.Instance.mapModel.canMove = true;
            return;
        }
        Status(false);
        MapManager.Instance.mapModel.canMove = true;
    }
    /// <summary>
    /// 返回大地图界面
    /// </summary>
    public void GoBackToMap()
    {
        Ray ray = Global.camera.cameraComponent.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // No layer mask is used. Taps on ship, fishing-ground or Root colliders within 0.6 units
        // are left to ShipClick.
        if (Physics.Raycast(ray, out hit, 0.6f))
        {
            if (hit.collider.name.Contains("Chuan") || hit.collider.name.Contains("yuchang") || hit.collider.name == "Root")
            {
                return;
            }
        }
        Status(false);
        MapManager.Instance.mapModel.canMove = true;
    }

    public IEnumerator initData(IslandInfo islandInfo, int islandNO, bool needReverse = false)
    {
        for (int i = 0; i < uiShipelements.Length; i++)
        {
            uiShipelements[i].GetComponent<UIShipElement>().InitData(islandInfo.Ships[i]);
        }
        if (needReverse)
        {
            // A 180° turn around Y mirrors the panel to the other side of the ship.
            background.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            background.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, 0);
        }
        yield return 0;
    }

    /// <summary>
    /// 建造船只
    /// </summary>
    /// <param name="currentPlanet">岛屿ID</param>
    /// <param name="buyLevel">建造等级</param>
    /// <returns></returns>
    public IEnumerator BuyShip(int currentPlanet, int buyLevel)
    {
        // buyLevel must be 1 through the element count, with a non-null element; otherwise the
        // purchase is dropped.
        if (uiShipelements == null || uiShipelements.Length < buyLevel || buyLevel <= 0 || uiShipelements[buyLevel - 1] == null)
        {
            isBuying = false;
            yield break;
        }
        // The button animation runs alongside the request; only the success path waits for it.
        Coroutine animation_UIShips = StartCoroutine(UIShipShopingAnimation(buyLevel));
        long usrLeftMoney = Global.userData.money - MapManager.Instance.mapModel.IslandInfos[currentPlanet - 1].Ships[buyLevel - 1].Money;
        if (usrLeftMoney < 0)
        {
            // Money minus the negative remainder equals the full price. For example, money 300 and
            // price 800 give a remainder of -500, and 300 - (-500) = 800.
            ShortCutManager.quickPayMoeny = Global.userData.money - usrLeftMoney;
            ShortCutManager.Show(ShopType.Money);
            isBuying = false;
            Status(false);
        }
        else
        {
            // The loading flag covers the request and is cleared after both success and failure.
            Global.loadingActive = true;
            WWWForm form = new WWWForm();
            form.AddField("planet", currentPlanet);
            form.AddField("level", buyLevel);
            HTTPOperation operation = HTTP.Submit("bigMap/buy", form);
            yield return operation;
            LitJson.JsonData json = operation.GetJsonData();
            // A missing "ret" reads as int.MinValue and is treated as a failure.
            if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
            {
                Status(false);
                int getFeed = JsonUtils.GetInt(json, "collectFish", 0);
                int money = JsonUtils.GetInt(json, "money", 0);
                int planet = JsonUtils.GetInt(json, "planet", 0);
                int level = JsonUtils.GetInt(json, "level", 0);
                float recoverTime = JsonUtils.GetFloat(json, "recoverTime", 0f);
                float indicatorTime = JsonUtils.GetFloat(json, "indicatorTime", 0f);
                // MoneyHaveCost grows by the client-side price, while money is replaced by the
                // server's value.
                Global.userData.MoneyHaveCost += MapManager.Instance.mapModel.IslandInfos[currentPlanet - 1].Ships[buyLevel - 1].Money;
                Global.userData.money = money;
                MapManager.Instance.collectFishController.fishCollect = getFeed;
                MapManager.Instance.collectFishController.recoverTime = recoverTime;
                MapManager.Instance.collectFishController.indicatorTime = indicatorTime;
                // Working is cleared before the calculation coroutine restarts with the server's
                // new values.
                MapManager.Instance.collectFishController.Working = false;
                MapManager.Instance.collectFishController.CalculationCoroutine = CoroutineProxy.Start(MapManager.Instance.collectFishController.StartCalculation());
                AudioPlayer.Play("MapShipLevelUp.mp3");
                yield return MapManager.Instance.map.SetShipModelLevel(currentPlanet - 1, buyLevel, 0.5f);
                yield return animation_UIShips;
                // The element states come from the server's level; a missing level gives 0.
                setLevel((Level)(0 + level));
                yield return new WaitForSeconds(0.5f);
                // isBuying is cleared before closing, so the next purchase is allowed once the
                // panel hides.
                isBuying = false;
                GoBackToMapByBuy();
            }
            else
            {
                switch (JsonUtils.GetInt(json, "ret", int.MinValue))
                {
                    case -41:
                        Debug.LogError("购买大地图渔船,参数不符合购买要求或金币数量不够:" + -41);
                        break;
                    case -40:
                        Debug.LogError("购买大地图渔船,数据更新失败:" + -40);
                        break;
                    case -5:
                        Debug.LogError("购买大地图渔船,客户端参数不合法:" + -5);
                        break;
                    case -500:
                        Debug.LogError("购买大地图渔船,服务器错误:" + -500);
                        break;
                    default:
                        Debug.LogError("购买大地图渔船失败:" + JsonUtils.GetInt(json, "ret", int.MinValue));
                        break;
                }
                // Every failure code, listed or not, ends with BadNetwork and a hidden panel.
                NetUtils.BadNetwork();
                isBuying = false;
                MapManager.Instance.mapModel.canMove = true;
                Status(false);
            }
            Global.loadingActive = false;
        }

        // Runs after every branch, including the not-enough-money path.
        if (MapShipGuide.isGuiding && MapManager.Instance.collectFishController.CanCollect() && MapManager.Instance.mapshipguide!=null)
        {
            MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.FishCollect;
        }
    }

    /// <summary>
    /// 清除船只
    /// </summary>
    /// <returns></returns>
    public IEnumerator ClearShip()
    {
        // Posts a fixed field to "bigMap/del" and only logs the result; no local state changes.
        WWWForm form = new WWWForm();
        form.AddField("iceiceice", "iceiceice");
        HTTPOperation operation = HTTP.Submit("bigMap/del", form);
        yield return operation;
        LitJson.JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
        {
            Debug.LogError("清除成功");
            yield break;
        }
        else
        {
            Debug.LogError("清除失败：" + JsonUtils.GetInt(json, "ret", int.MinValue));
            yield break;
        }
    }

    IEnumerator UIShipShopingAnimation(int level)
    {
        UIShipElement ue = uiShipelements[level - 1].GetComponent<UIShipElement>();
        if (ue != null)
        {
            // Waits for the element's click animation when the component is present, then one more
            // frame.
            yield return ue.ClickAnimation();
        }
        yield return 0;
    }

    /// <summary>
    /// 隐藏or显示船只信息
    /// </summary>
    /// <param name="show"></param>
    public void Status(bool show)
    {
        // The element states are recomputed from the current island's level on every show and
        // hide.
        setLevel((Level)(0 + MapManager.Instance.mapModel.IslandInfos[MapManager.Instance.mapModel.CurrentIslandNum - 1].CurrentlLevel));
        HOTween.Kill(transform);

        if (show)
        {
            // Showing activates the children first, then fades in. Hiding fades out first, then
            // deactivates them. So Status() stays true until the fade-out completes.
            background.SetActive(show);
            button.SetActive(show);
            shipLevels.SetActive(show);
            notice.SetActive(show);
            HOTween.To(cg, 0.2f, new TweenParms().Prop("alpha", 1)
                .OnComplete(() =>
                {
                    mShipClick.ClickUIFinish = true;
                }));
        }
        else
        {
            // ShipClick ignores taps while this flag is set.
            isHiding = true;
            HOTween.To(cg, 0.2f, new TweenParms().Prop("alpha", 0)
                .OnComplete(() =>
                {
                    background.SetActive(show);
                    button.SetActive(show);
                    shipLevels.SetActive(show);
                    notice.SetActive(show);
                    isHiding = false;
                    mShipClick.ClickUIFinish = true;
                }));
        }
    }

    /// <summary>
    /// 查询当码头界面是否显示
    /// </summary>
    /// <returns></returns>
    public bool Status()
    {
        // Visibility is judged by shipLevels, which is switched off only after a fade-out
        // finishes.
        return shipLevels.activeInHierarchy;
    }

    public void SetModel(ShipClick shipClick)
    {
        mShipClick = shipClick;
    }
}
