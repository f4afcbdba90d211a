/*
 * Drives the invite-friends panel. The static `show` coroutine starts `InviteModel.RequestDatas`
 * in parallel, loads and instantiates the panel prefab once into `mInstance`, and then runs
 * `ShowPanel`. `ShowPanel` waits for the request and fills the virtual list through `RequestItem`
 * and `ReleaseItem`, which draw rows from a pool. It also animates the progress bar and the Spine
 * character. `invite` either opens the platform friend-invite flow or routes to the friends
 * screen. On Tencent, a successful invite can claim a reward through `GetReward`, which posts a
 * signed form and applies the returned properties.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;
using LitJson;

public class InviteActivities : MonoBehaviour {

	public static InviteActivities mInstance;
	private static GameAssetRequest request;
	
	public GameObject itemPrefab;
	public VirtualList virtualList;
	public RectTransform fill;
	public GameObject loading;
	public GameObject tiliObj;
	public GameObject diamondObj;
    public Image btnBg;
    public GameObject tencentObj;
    public GameObject fbObjBtn;
    [SerializeField]
    private Image tencentIcon;
    [SerializeField]
    private Text schedule;
    [SerializeField]
    private Spine.Unity.SkeletonGraphic spine;
    [SerializeField]
    private Sprite qq;
    [SerializeField]
    private Sprite wx;
    [SerializeField]
    private Sprite blue;
    [SerializeField]
    private Sprite green;

	private ObjectPool itemPool;
	private Popup popup;

    /// <summary>
    /// Toggles the Oasis-only and Tencent-only widgets by `Global.platform`. Picks the button
    /// background from whether `loginType` is 4 and the Tencent icon from whether it is 3. It hooks
    /// the virtual list's item callbacks to the pool before any list is built.
    /// </summary>
    private void Awake()
    {
        fbObjBtn.gameObject.SetActive(Global.platform == Platform.Oasis);
        tiliObj.gameObject.SetActive(Global.platform == Platform.Oasis);
        diamondObj.gameObject.SetActive(Global.platform == Platform.Tencent);
        tencentObj.gameObject.SetActive(Global.platform == Platform.Tencent);
        btnBg.sprite = Global.loginType == 4 ? green : blue;

        popup = GetComponent<Popup>();
        virtualList.requestItem = RequestItem;
        virtualList.releaseItem = ReleaseItem;
        loading.SetActive(false);
        itemPool = new ObjectPool(itemPrefab, 12, false);
        spine.enabled = false;
        tencentIcon.sprite = Global.loginType == 3 ? qq : wx;
        tencentIcon.SetNativeSize();
    }

	void Start () {
		GameObject.Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	/// <summary>
	/// Returns null while the model holds no rows. Otherwise it takes a pooled row and binds it to
	/// the `InviteInfo` at the same index, so `index` must be below `InviteModel.datas.Count`.
	/// </summary>
	private Transform RequestItem(int index){
		if(InviteModel.datas.Count <= 0){
			return null;
		}
		InviteActivityItem item = itemPool.Retrive().GetComponent<InviteActivityItem>();
		item.Parse(InviteModel.datas[index]);
		return item.transform;
	}
	
	private void ReleaseItem(Transform item, int index){
		itemPool.Recycle(item.gameObject);
	}

	
	/// <summary>
	/// Holds `Global.locked` for the whole wait so that at least `delay` seconds pass before the
	/// panel opens. For example, with delay 0.4 and a prefab load of 0.1 s it waits another 0.3 s;
	/// a 0.5 s load gives Max(−0.1, 0) = 0.
	/// </summary>
	public static IEnumerator show(float delay = .4f){
		Global.locked = true;
		CoroutineProxy.Start(InviteModel.RequestDatas());
		float time = Time.time;

		if(mInstance == null){
			request = GameAssets.LoadAsync<GameObject>("ActivityInvite/UI_ActivityInvite");
			yield return request;
			mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<InviteActivities>();
		}
		yield return new WaitForSeconds(Mathf.Max(delay - (Time.time - time), 0f));
		if(mInstance != null){
			CoroutineProxy.Start(mInstance.ShowPanel());
		}
		Global.locked = false;
	}

	/// <summary>
	/// Clears the previous progress text, list and animation before the popup shows, so a reopened
	/// panel does not flash stale content.
	/// </summary>
	protected IEnumerator ShowPanel () {
        schedule.text = string.Empty;
        virtualList.ClearList();
        spine.enabled = false;
		CoroutineProxy.Start(popup.Show(true));

		BackInfo info = new BackInfo(name);
		info.close = close;
		EventCenter.Invoke("WindowChange", info);

		// The data request was started by `show`, so this only polls `isRequesting`. An empty
		// result after it ends, including a non-zero `ret`, is treated as a bad network.
		loading.SetActive(true);
		while(InviteModel.isRequesting){
			yield return null;
		}
		loading.SetActive(false);

        if(InviteModel.datas.Count <= 0){
			NetUtils.BadNetwork();
			yield break;
		}
		yield return new WaitForSeconds(0.3f);
		virtualList.Rebuild(InviteModel.datas.Count);
		// The fill width is 539 × rewarded/10 at a fixed height of 43. For example, 4 rewarded
		// gives 215.6, and the label reads "4/10".
		HOTween.To(fill, 1.2f, new TweenParms().Prop("sizeDelta", new Vector2(539f * (InviteModel.rewarded/10f), 43f)).Ease(EaseType.Linear));
        schedule.text = string.Format("{0}/{1}", InviteModel.rewarded, 10);

        yield return SpineShow();

    }

    /// <summary>
    /// Waits one frame before enabling the skeleton, then plays "out" once and switches to the
    /// looping "loop" animation after it completes.
    /// </summary>
    private IEnumerator SpineShow()
    {
        yield return new WaitForEndOfFrame();
        spine.enabled = true;
        spine.ChangeAnimation("out", false, 1);
        yield return spine.WaitForCompletion();
        spine.ChangeAnimation("loop", true, 1);
    }

	public void close(){
		loading.SetActive(false);
		StartCoroutine(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		info.isCleanList = true;
		EventCenter.Invoke<BackInfo>("CloseWindow", info);
	}

	/// <summary>
	/// On Tencent the panel stays open and the in-app invite runs. Other platforms close the panel
	/// before handing control to the friends controller.
	/// </summary>
	public void invite(){
        if (Global.platform == Platform.Tencent)
        {
            showInvite();
            return;
        }
        close();
        FriendsController.GetInstance().Route();
    }

    private void showInvite()
    {

        FriendsController.GetInstance().TencentFriend.InviteFriend(InviteFriendCallBack);
    }

	void OnDestroy(){
		itemPool.Destroy();
		request.Unload();
	}

    /// <summary>
    /// If a reward is claimable, the success goes straight to `GetReward` and the local invite
    /// count is not incremented. Otherwise the count rises by one.
    /// </summary>
    private void InviteFriendCallBack(bool isSucc)
    {
        if (isSucc)
        {
            // 检测是否已经达到领取奖励条件
            if (FriendsController.GetInstance().CanGetReward)
            {
                GetReward();
                return;
            }

            FriendsController.GetInstance().InviteFriendsNum += 1;
        }
        else
        {
            TopTip.Show(Language.GetText("Tencent.invite.fail"));
        }

    }

    /// <summary>
    /// The form carries the local timestamp in "type" and an MD5 of that timestamp joined with a
    /// fixed string in "sign".
    /// </summary>
    public void GetReward()
    {
        WWWForm form = new WWWForm();
        long timeStamp = NewDays.LocalTimeStamp;
        form.AddField("sign", Utils.StringToMD5(timeStamp + "SIGN_SECRET_PLACEHOLDER"));
        form.AddField("type", timeStamp.ToString());

        HTTP.Submit("userinvite/sendReward", form, (json) =>
        {
            // A missing "ret" reads as `int.MinValue` and falls into the network-error branch. A
            // value of 1 routes to the friends screen instead.
            int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
            if (ret == 0) //领取成功
            {
                FriendsController.GetInstance().InviteFriendsNum = JsonUtils.GetInt(json, "limit");
                FriendsController.GetInstance().InviteFriendsMaxNum = JsonUtils.GetInt(json, "max");
                if (FriendsController.GetInstance().CanHidePanel)
                {
                    close();
                }
                CoroutineProxy.Start(RewardGain(json));
                //每日任务记录：领取每日邀请奖励
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "invite", "record", 1));

                //设置好友页面弹出
                if (FriendsController.GetInstance().IsShowInviteAll)
                {
                    UIfriendsInviteAll.Show();
                }
            }
            else if (ret == 1)    //不满足领取条件
            {
                FriendsController.GetInstance().Route();
            }
            else //网络出错
            {
                NetUtils.BadNetwork();
            }
        });
    }

    /// <summary>
    /// Property changes are applied and awaited before any pet is granted. A "pet" value of 0 or
    /// less grants nothing.
    /// </summary>
    IEnumerator RewardGain(JsonData json)
    {
        yield return UserProperty.Update(json).WaitForCompletion();
        int petId = JsonUtils.GetInt(json, "pet", 0);
        if (petId > 0)
        {
            Pet.GainPet(petId);
        }
    }
}
