/*
 * Shows a button with a friend's head and level that slides in from the left while the island view
 * is idle, and opens BeyondFriendReward. Initialize loads and fills it once, Update decides each
 * frame whether it should be visible, and the visible setter tweens the container between two
 * positions. Start opens the reward popup by itself only when the star count reaches the friend's
 * level while the button exists. BeyondFriendData reads the friend's profile and reward values
 * from JSON.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BeyondFriendButton : MonoBehaviour 
{
	private static BeyondFriendButton mInstance;
	private static GameAssetRequest request;
	
	public HeadImage head;
	public Text level;
	public GameObject effect;
	public RectTransform container;

	private Vector2 showPosition;
	private Vector2 hidePosition;

	private bool mVisible;

	private void Awake()
	{
		showPosition = container.anchoredPosition;
		// The hidden position is 240 units to the left of the layout position, and the container
		// starts there to match mVisible being false.
		hidePosition = showPosition - Vector2.right * 240;
		container.anchoredPosition = hidePosition;
	}

	private void OnEnable()
	{
		EventCenter.AddListener("StarChanged", OnStarChanged);
	}
	
	private void OnDisable()
	{
		EventCenter.RemoveListener("StarChanged", OnStarChanged);
	}

	private IEnumerator Start()
	{
		transform.SetAsFirstSibling();
		OnStarChanged(null);

		// If the stars already reach the level at start, the popup is not opened by itself; the
		// player has to click.
		if(Global.userData.stars >= Global.userData.beyondFriend.level)
		{
			yield break;
		}

		while(!Global.userData.beyondFriend.canReward) yield return 0;
		
		// Waits until the button is visible and no busy, camera or login-queue state is active,
		// and stops waiting if a new island search begins.
		while(!visible || Global.busy || !Global.camera.isPlayOrIsland || LoginTaskQueue.running)
		{
			if(Global.isFindingNewIsland) yield break;
			yield return 0;
		}
		yield return BeyondFriendReward.Show();
	}

	private void OnDestroy()
	{
		request.Unload();
	}

	private void Update()
	{
		// Every one of these conditions must pass for the button to slide in; otherwise it slides
		// out.
		if(!Global.activityVisible || !Global.mainUIVisible || Global.camera.status != CameraStatus.Island || 
		   Global.camera.focusing || Global.isPopup || Global.userData.guide > 0)
		{
			visible = false;
			return;
		}
		visible = true;
	}

	private void OnStarChanged(object args)
	{
		effect.SetActive(Global.userData.beyondFriend.canReward);
	}

	private bool visible
	{
		get
		{
			return mVisible;
		}
		set
		{
			// Update assigns this every frame, so an unchanged value must return here or the tween
			// would restart every frame.
			if(mVisible == value) return;
			mVisible = value;
			
			// Killing the running tween lets a slide in the opposite direction take over from the
			// current position.
			Holoville.HOTween.HOTween.Kill(container);
			// The container is turned on before any slide, and OnTweenComplete turns it off only
			// after a slide out.
			container.gameObject.SetActive(true);
			Holoville.HOTween.HOTween.To(container, Config.MainUITweenDuration, new Holoville.HOTween.TweenParms()
			                             .Prop("anchoredPosition", mVisible ? showPosition : hidePosition)
			                             .OnComplete(OnTweenComplete));
		}
	}
	
	private void OnTweenComplete()
	{
		if(!mVisible)
		{
			container.gameObject.SetActive(false);
		}
	}

	public static IEnumerator Initialize()
	{
		if(mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("BeyondFriend/BeyondFriendButton");
			yield return request;
			GameObject go = Instantiate((request.asset as GameObject)) as GameObject;
			mInstance = go.GetComponent<BeyondFriendButton>();
			mInstance.SetData(Global.userData.beyondFriend);
        }
    }

	public static void OnRewarded()
	{
		// Destroying the button triggers OnDestroy, which unloads its prefab request.
		if(mInstance != null) Destroy(mInstance.gameObject);
	}

	public void OnClick()
	{
		StartCoroutine(BeyondFriendReward.Show());
	}

	private void SetData(BeyondFriendData data)
	{
		head.SetHead(data.head, data.headUrl);
		level.text = data.level.ToString();
	}
}

public class BeyondFriendData
{
	public string nick;
	public string headUrl;
	public int head;
	
	public int level;
	public int energy;
	public int money;

	public bool mCanReward;
	public bool rewarded;

	public BeyondFriendData(LitJson.JsonData json)
	{
		nick = JsonUtils.GetString(json, "name", string.Empty);
		headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
		head = JsonUtils.GetInt(json, "cur_pic", 0);

		level = JsonUtils.GetInt(json, "star", 0);
		// Energy and money come from the nested "reward" object under the keys "tili" and "money".
		energy = JsonUtils.GetInt(JsonUtils.GetJson(json, "reward"), "tili", 0);
		money = JsonUtils.GetInt(JsonUtils.GetJson(json, "reward"), "money", 0);
	}

	public bool canReward
	{
		get
		{
            // Reads the global user data, not this instance's level, and reports false while
            // UIIslandUpgrade has a request running.
            return Global.userData.stars >= Global.userData.beyondFriend.level && !UIIslandUpgrade.isRequesting;
        }
    }
}
