/*
 * Keeps the logged-in player's session keys, build and channel info, config strings, profile and
 * currency counters. Most counters are properties that ignore unchanged values and otherwise raise
 * a named EventCenter event. Parse and ParseFromUpdateGame write several backing fields directly,
 * so those loads raise nothing. Parse also fills shared objects outside this class (island, wheel
 * and friend data) and saves a few values to PlayerPrefs. Initialize must run before
 * UpdateChannelFromTencent, which reads platform.
 */
using System;
using UnityEngine;
using LitJson;

public class UserData
{
    public int maxIslandId;
    public string mtkey = string.Empty;
    public string skey = string.Empty;
    public string deviceToken = string.Empty;
    public int uid;
    public string feedTag;

    public string platform;
    public string version = string.Empty;
    public string subVersion;
    public string versionText;
    public int versionCode;
    public string device = string.Empty;
    public string channel = string.Empty;
    public string assetBundlesConfig;
    public string languageConfig;
    public string goldConfig;
    public string petConfig;
    public string skillConfig;
    public string feedConfig;
    public string socketUrl = string.Empty;
    public int head;
    public string headUrl = string.Empty;
    public int flag;
    public int connectFbReward;
    public long fbReward = 1000000;
    public bool showGiftCode = true;
    public long wantedMoney = 300000;
    public JsonData guideReward;
    public int guide;
    public string subscriberId = string.Empty;
    public string mapConfig = string.Empty;
    /// <summary>
    /// 每个岛上的关卡数量（单星数量）
    /// </summary>
    public int starPreIsland;
    public int buyNum;
    public int nextili;
    public bool payer;
    public bool isSimAvailiable;
    public BeyondFriendData beyondFriend;

    public int __fishCount;
    /// <summary>
    /// -1 means not yet set. The getter reports it, like any other non-positive count, as 0, and
    /// __fishCount mirrors each value assigned through the setter.
    /// </summary>
    int _fishCount = -1;
    int _heart;
    int _summon;
    int _shell;
    long _money = -1;

    public long __money;

    int _diamond;

    int _stars = -1;

    public int __stars;

    public int fishCount
    {
        get
        {
            return _fishCount > 0 ? _fishCount : 0;
        }
        set
        {
            if (_fishCount == value)
                return;
            // The first assignment after -1 never raises the red point; later increases do.
            if ((_fishCount != -1) && (value > _fishCount))
                Pet.needShowRedPoint = true;
            _fishCount = value;
            __fishCount = _fishCount;
            EventCenter.Invoke("FishChanged", _fishCount);
        }
    }

    public int heart
    {
        get
        {
            return _heart;
        }
        set
        {
            if (value == _heart)
                return;
            _heart = value;
            EventCenter.Invoke("HeartChanged", _heart);
        }
    }

    public int summon
    {
        get
        {
            return _summon;
        }
        set
        {
            if (value == _summon)
                return;
            _summon = value;
            EventCenter.Invoke("SummonChanged", _summon);
        }
    }

    public int shell
    {
        get
        {
            return _shell;
        }
        set
        {
            if (value == _shell)
                return;
            _shell = value;
            EventCenter.Invoke("ShellChanged", _shell);
        }
    }

    public long money
    {
        get
        {
            return _money;
        }
        set
        {
            if (_money == value)
                return;
            // Only decreases count as spending, recorded as the int difference: 5000 → 3000
            // records 2000.
            if (value < _money)
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "cost_money", "record", (int)(_money - value)));
            _money = value;
            __money = _money;
            EventCenter.Invoke("MoneyChanged", _money);
        }
    }

    /// <summary>
    /// __money holds the last value set through the setter. Parse and ParseFromUpdateGame write
    /// _money without touching it, so this reassigns that earlier value and raises the usual
    /// events.
    /// </summary>
    public void ResumeMoney()
    {
        money = __money;
    }

    public int diamond
    {
        get
        {
            return _diamond;
        }
        set
        {
            if (_diamond == value)
                return;
            _diamond = value;
            EventCenter.Invoke("DiamondChanged", _diamond);
        }
    }

    public int stars
    {
        get
        {
            return _stars;
        }
        set
        {
            // Each change is saved under a guest or non-guest PlayerPrefs key before StarChanged
            // fires.
            if (_stars == value)
                return;
            _stars = __stars = value;
            string lable = !Global.isGuest ? "Facebook.star" : "Guest.star";
            PlayerPrefs.SetInt(lable, _stars);
            EventCenter.Invoke("StarChanged", _stars);
        }
    }

    /// <summary>
    /// The setter keeps __stars equal to _stars, so this has an effect only if the public __stars
    /// was changed elsewhere.
    /// </summary>
    public void ResumeStars()
    {
        stars = __stars;
    }

    int mWantedCount;

    public int wantedCount
    {
        get
        {
            return mWantedCount;
        }
        set
        {
            // On an increase, the wanted effect plays for the difference before the count is
            // stored; e.g. 2 → 5 plays it for 3.
            if (mWantedCount != value)
            {
                if (value > mWantedCount) UserProperty.PlayWantedEffect(value - mWantedCount);

                mWantedCount = value;
                EventCenter.Invoke("OnWantedCountChange", null);
            }
        }
    }

    /// <summary>
    /// Same as the wantedCount setter, except the effect plays only when effect is true.
    /// </summary>
    public void SetWantedCount(int value, bool effect)
    {
        if (mWantedCount != value)
        {
            if (value > mWantedCount && effect) UserProperty.PlayWantedEffect(value - mWantedCount);

            mWantedCount = value;
            EventCenter.Invoke("OnWantedCountChange", null);
        }
    }

    /// <summary>
    /// VIP的状态
    /// </summary>
    /// <value>The vip status.</value>
    public VIPStatus vipStatus
    {
        get
        {
            // -1 means never VIP, 0 means expired, and any other value means active.
            if (_vip == -1) return VIPStatus.notVIP;

            if (_vip == 0) return VIPStatus.overdue;

            return VIPStatus.vip;
        }
    }
    /// <summary>
    /// VIP剩余天数（是否已经过期得查看vip sec)
    /// </summary>
    public int vip
    {
        get
        {
            if (vipStatus != VIPStatus.vip)
                return 0;
            // Remaining seconds minus local seconds elapsed since game start, in whole days
            // rounded down. For example, 200000 stored with 20000 elapsed gives 180000 / 86400 ≈
            // 2.08, so 2.
            return Mathf.FloorToInt((_vip - (NewDays.LocalTimeStamp - NewDays.GameStartLocalTimeStamp)) / 86400f);
        }
    }

    /// <summary>
    /// VIP剩余的秒数，vip - 0代表已经过期，vip -1代表从来都不是VIP
    /// </summary>
    public long vipSec { get { return _vip; } }

    long _vip;

    /// <summary>
    /// 更新VIP状态（vip:-1则为非VIP，0为过期，大于0则为剩余时间）
    /// </summary>
    /// <param name="sec"></param>
    public void UpdateVIP(long sec)
    {
        // Sets _vip to sec by adding the difference, so the daily-task record fires only when sec
        // exceeds the current value; from -1 to 3600 adds 3601.
        AddVIP(sec - vipSec);
    }

    /// <summary>
    /// 增加VIP时长
    /// </summary>
    /// <param name="sec"></param>
    public void AddVIP(long sec)
    {
        _vip += sec;
        if (sec > 0)
            EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "vip", "record", 1));

    }

    int _speaker;

    /// <summary>
    /// 大喇叭
    /// </summary>
    public int speaker
    {
        get { return _speaker; }
        set
        {
            if (value == _speaker)
                return;
            // Negative values are stored as 0.
            _speaker = Mathf.Max(0, value);
            EventCenter.Invoke("ChatHornChange", null);
        }
    }

    public string mNick = string.Empty;

    public string nick
    {
        // The conversion runs on every read; the raw value is what gets stored and saved.
        get { return Utils.ConvertText(mNick); }
        set
        {
            if (mNick == value)
                return;
            mNick = value;
            string lable = !Global.isGuest ? "Facebook.nick" : "Guest.nick";
            PlayerPrefs.SetString(lable, mNick);
        }
    }

    long _logintimeStamp;
    /// <summary>
    /// 登录时的时间戳
    /// </summary>
    public long loginTimeStamp
    {
        get { return _logintimeStamp; }
        set
        {
            // Only the first non-zero value is kept; later logins keep the original timestamp.
            if (_logintimeStamp == 0)
                _logintimeStamp = value;
        }
    }

    public long serverTime
    {
        get
        {
            // Estimates the current server time as the login timestamp of Global.userData plus the
            // local seconds elapsed since game start.
            return Global.userData.loginTimeStamp + (NewDays.LocalTimeStamp - NewDays.GameStartLocalTimeStamp);
        }
    }

    long mMoneyHaveCost;
    public long MoneyHaveCost
    {
        get { return mMoneyHaveCost; }
        set
        {
            // The value is tracked only while guide is 0; otherwise assignments are ignored.
            if (Global.userData.guide == 0 && mMoneyHaveCost != value)
            {
                mMoneyHaveCost = value;
                EventCenter.Invoke("MoneyCost", mMoneyHaveCost);
            }
        }
    }

    public void Initialize()
    {
        // Runs once: after platform is set, later calls do nothing.
        if (string.IsNullOrEmpty(platform))
        {
            platform = Utils.GetPlatform(Application.platform);
            string runningVersion = Application.version;
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                version = runningVersion;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                version = IOSNative.GetVersion();
            }
            else
            {
                // Outside the macOS editor and iPhone, the debug version and the build version are
                // compared by version code, and the higher one is used.
                version = Utils.GetVersionCode(Config.AndroidDebugVersion) > Utils.GetVersionCode(runningVersion) ? Config.AndroidDebugVersion : runningVersion;
            }
            subVersion = "0";
            versionText = Utils.AddVersionFlag(version);
            versionCode = Utils.GetVersionCode(version);
            device = platform.ToLower();
            channel = platform.ToLower();
            // The spam flag adds a _spam suffix to the channel.
            if (OasisDelegate.isSpam) channel += "_spam";
        }
    }

    public void UpdateChannelFromTencent()
    {
        // Non-mobile runs keep the current channel.
        if (!Application.isMobilePlatform)
        {
            return;
        }
        string extra = string.Empty;
        switch (Global.loginType)
        {
            case 3: extra = "QQ";
                break;
            case 4: extra = "WX";
                break;
        }
        // The channel is rebuilt from platform, so a _spam suffix added by Initialize is dropped.
        // Login types 3 and 4 add their own suffix; other types add none.
        channel = platform.ToLower() + extra;
    }

    public void ParsePayHabbit(JsonData json)
    {
        JsonData payHabbit = JsonUtils.GetJson(json, "payHabbit");
        // Without the payHabbit block the previous values stay; with it, a missing count defaults
        // to 1.
        if (payHabbit != null)
        {
            buyNum = JsonUtils.GetInt(payHabbit, "tili", 1);
            nextili = JsonUtils.GetInt(payHabbit, "nextili", 0);
            payer = JsonUtils.GetInt(payHabbit, "payer", 0) != 0;
        }
    }

    public void Parse(JsonData json)
    {
        starPreIsland = JsonUtils.GetInt(json, "starPreIsland", 30);
        mtkey = JsonUtils.GetString(json, "mtkey", string.Empty);
        skey = JsonUtils.GetString(json, "skey", string.Empty);
        deviceToken = JsonUtils.GetString(json, "deviceToken", string.Empty);
        uid = JsonUtils.GetInt(json, "uid", 0);
        // Assigned through the setter, so a changed name is also saved to PlayerPrefs.
        nick = JsonUtils.GetString(json, "name", string.Empty);
        head = JsonUtils.GetInt(json, "cur_pic", 0);
        // Wraps the picture index into 1..HeadCount. With a HeadCount of 30, 31 becomes 1 and 30
        // stays 30; 0 stays 0 because C# remainders keep the sign of the dividend.
        head = (head - 1) % Config.HeadCount + 1;
        headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
        // Only the first broadcast URL in the array is used; a missing or empty array leaves the
        // field empty.
        socketUrl = json.Keys.Contains("BRODACAST_URL") && json["BRODACAST_URL"].Count > 0 ? (string)json["BRODACAST_URL"][0] : string.Empty;
        feedTag = JsonUtils.GetString(json, "feedTag", string.Empty);
        // Goes through the setter, so only the first login's timestamp is kept.
        loginTimeStamp = JsonUtils.GetLong(json, "_t", 0);

        Config.TimeZone = JsonUtils.GetInt(json, "timezone", Config.TimeZone);
        guide = JsonUtils.GetInt(json, "guide", 0);

        // Written directly, so there is no MoneyChanged event, no spending record, and __money is
        // left as it was.
        _money = JsonUtils.GetLong(json, "money", 0);
        _diamond = JsonUtils.GetInt(json, "diamond", 0);
        flag = JsonUtils.GetInt(json, "cur_flag", 0);
        // Goes through the setter, so the star count is saved to PlayerPrefs and StarChanged
        // fires.
        stars = JsonUtils.GetInt(JsonUtils.GetJson(json, "planet"), "star", 0);
        maxIslandId = JsonUtils.GetInt(json, "planetCount", 0);
        // In the editor the maximum is raised to at least the self island id.
        if (Utils.IsUnityEditor())
            maxIslandId = Mathf.Max(HardCode.SelfIslandId(0), maxIslandId);
        assetBundlesConfig = JsonUtils.GetString(json, "AssetBundles", string.Empty);
        goldConfig = JsonUtils.GetString(json, "goldConfig", string.Empty);
        petConfig = JsonUtils.GetString(json, "petConfig", string.Empty);
        skillConfig = JsonUtils.GetString(json, "skillConfig", string.Empty);
        feedConfig = JsonUtils.GetString(json, "propsConfig", string.Empty);
        connectFbReward = JsonUtils.GetInt(json, "connectFbReward", 0);
        // A missing key falls back to int.MinValue, which is non-zero, so only an explicit 0 hides
        // the gift code.
        showGiftCode = JsonUtils.GetInt(json, "isCode", int.MinValue) != 0;

        JsonData props = JsonUtils.GetJson(json, "props");
        // Prop counts are written to backing fields without raising change events; a missing vip
        // entry means never VIP (-1).
        mWantedCount = JsonUtils.GetInt(props, "tongjiling", 0);
        _heart = JsonUtils.GetInt(props, "heart", 0);
        _vip = JsonUtils.GetLong(props, "vip", -1);
        _speaker = JsonUtils.GetInt(props, "speaker", 0);
        _summon = JsonUtils.GetInt(props, "summon", 0);
        _shell = JsonUtils.GetInt(props, "dungeongun", 0);

        mapConfig = JsonUtils.GetString(json, "mapConfig", string.Empty);
        languageConfig = JsonUtils.GetString(json, "upLanguage", string.Empty);

        // Must come after maxIslandId is set, because island parsing caps its id with
        // Global.userData.maxIslandId.
        Global.islandData.Parse(json);
        JsonData jd_wheel = JsonUtils.GetJson(json, "zhuanpan");
        Global.wheelData.Parse(jd_wheel, false);
        Global.tj.Parse(JsonUtils.GetJson(json, "tj"));
        Global.AssetBundleBaseUrl = JsonUtils.GetString(json, "APP_ROOT", string.Empty);
        Global.FeedUrl = Global.CgiBaseUrl + JsonUtils.GetString(json, "FEED_URL", "fanspage.html");
        Global.CdnUrl = JsonUtils.GetString(json, "CDN_ROOT", string.Empty);
        Config.InvitableFriendMaxCount = JsonUtils.GetInt(json, "invite_limit", Config.InvitableFriendMaxCount);
        // Rounds up to the next multiple of 100 unless the value is already a positive multiple:
        // 250 → 300, 0 → 100, -50 → 100, and 300 stays.
        if (Config.InvitableFriendMaxCount % 100 != 0 || Config.InvitableFriendMaxCount <= 0)
            Config.InvitableFriendMaxCount = (1 + Mathf.Max(0, Config.InvitableFriendMaxCount / 100)) * 100;
        JsonData betterThanYouJson = JsonUtils.GetJson(json, "BeyondFri");
        if (betterThanYouJson != null)
            beyondFriend = new BeyondFriendData(betterThanYouJson);
        fbReward = JsonUtils.GetLong(json, "fbReward", fbReward);
        guideReward = JsonUtils.GetJson(json, "guideReward");
        ParsePayHabbit(json);
        Global.QQTargetUrl = JsonUtils.GetString(json, "shareUrl", string.Empty);
        if (json.Keys.Contains("guideInfo"))
        {
            // Expects guideInfo to hold this exact nested path, down to the second stealInfo
            // entry.
            Global.wheelData.GuideCashking(json["guideInfo"][(int)NewbieGuideType.GuideCashKing]["userweapon_steal"]["data"]["stealInfo"][1]);
            NewbieGuide.skipGuideEnabled = JsonUtils.GetInt(json, "skipGuide", 0) != 0;
            // 独立的新手引导接口
            GuideServer.Initialize(json["guideInfo"], JsonUtils.GetString(json, "guidePlanet", string.Empty));
        }

        JsonData inviteNum = JsonUtils.GetJson(json, "inviteNum");
        FriendsController.GetInstance().InviteFriendsNum = JsonUtils.GetInt(inviteNum, "limit", 0);
        FriendsController.GetInstance().InviteFriendsMaxNum = JsonUtils.GetInt(inviteNum, "max", 0);
        FriendsController.GetInstance().InviteRewardNum = JsonUtils.GetInt(inviteNum, "dimond", 0);

        JsonData quickinvite = JsonUtils.GetJson(json, "defaultShare");
        FriendsController.GetInstance().SetQuietShareControllerData(quickinvite);

        if (!Global.isGuest)
        {
            PlayerPrefs.SetString("Facebook.nick", nick);
        }
        if (!string.IsNullOrEmpty(deviceToken))
        {
            PlayerPrefs.SetString("deviceToken", deviceToken);
        }
        // The uid and the island id from the island data just parsed are always saved; Save then
        // writes all preferences set above.
        PlayerPrefs.SetString("User.uid", uid.ToString());
        PlayerPrefs.SetInt("IslandId", Global.islandData.islandId);
        PlayerPrefs.Save();
    }

    public void ParseFromNewIsland(JsonData json)
    {
        // Unlike Parse, keeps the current stars when the key is missing and passes true to the
        // wheel parse.
        stars = JsonUtils.GetInt(JsonUtils.GetJson(json, "planet"), "star", stars);
        Global.islandData.Parse(json);
        JsonData jd_wheel = JsonUtils.GetJson(json, "zhuanpan");
        Global.wheelData.Parse(jd_wheel, true);
    }

    public void ParseFromUpdateGame(JsonData json)
    {
        // Written directly, raising no event; a missing key sets 0.
        _money = JsonUtils.GetLong(json, "money", 0);
        JsonData jd_wheel = JsonUtils.GetJson(json, "zhuanpan");
        Global.wheelData.Parse(jd_wheel, false);
        // Only the buildings part of the island is refreshed here, not its owner profile or
        // prices.
        Global.islandData.ParseBuildings(JsonUtils.GetJson(json, "planet"));
    }
}
