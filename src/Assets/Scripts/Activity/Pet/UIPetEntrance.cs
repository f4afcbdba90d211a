/*
 * Shows the pet menu entrance on the main UI. The instance registers itself in the static entrance
 * field, which btn and visible read. LateUpdate re-checks game state every frame and slides the
 * container to x 0 or x 160, deactivating it only if it is still hidden when the slide ends. Each
 * showing refreshes the new, level-up and hint badges.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class UIPetEntrance : MonoBehaviour
{
	public static Transform btn
	{
		get
		{
			if (entrance == null)
			{
				return null;
			}

			// The container's first child is the button.
			return entrance.container.GetChild (0);
		}
	}

	public static bool visible
	{
		get
		{
			return entrance != null && entrance.mVisible;
		}
	}

	private static UIPetEntrance entrance;
	private Transform container;
	private bool mVisible;
	private bool opened;

	[SerializeField]
	private RawImage icon;	// 中心背景图
	[SerializeField]
	private GameObject newIcon;
	[SerializeField]
	private GameObject up;
	[SerializeField]
	private GameObject notice;  //气泡提示
	[SerializeField]
	private GameObject petEntranceAniPrefab;
	private GameObject mPetEntranceAni;
	private GameObject petEntranceAni
	{
		get
		{
			if (mPetEntranceAni == null)
			{
				mPetEntranceAni = Instantiate (petEntranceAniPrefab);
			}
			return mPetEntranceAni;
		}
	}

	void Awake()
	{
		entrance = this;
		container = transform.GetChild (0);
		GetComponentInChildren<Button> ().onClick.AddListener (OnBtnClick);
		EventCenter.AddListener ("Logout", OnLogout);

		container.gameObject.SetActive (false);
	}

	void OnLogout(object obj)
	{
		EventCenter.RemoveListener ("Logout", OnLogout);
		Destroy (gameObject);
	}

	void OnBtnClick()
	{
		// Clicks are ignored while busy, unless the pet guide is running.
		if (Global.busy && !PetGuide.isGuiding)
		{
			return;
		}

		StartCoroutine (UIPet.ShowPets ());
		// Once opened, the hint bubble stays off on later showings.
		opened = true;
	}

	void LateUpdate()
	{
		if (Global.gameStatus != GameStatus.Playing || Global.userData.guide != 0)
		{
			return;
		}

		if (Global.activityVisible && Global.mainUIVisible
			&& Global.camera.isPlayOrIsland && !Global.camera.focusing
			&& !Global.isPopup && Pet.datas.Count > 0 && Global.wheelData.isPetGuided)
		{
			// Toggles only on a state change, so the tweens are not restarted every frame.
			if (!mVisible) Show ();
		}
		else
		{
			if (mVisible) Hide ();
		}
	}

	void Show()
	{
		container.gameObject.SetActive (true);
		icon.texture = PetCameraController.getPetShow (5, false);	// 海马

		HOTween.Kill (container);
		HOTween.To (container, Config.MainUITweenDuration, new TweenParms ()
			.Prop ("anchoredPosition", new Vector2(0, 0)));

		mVisible = true;

		SetNewIconActive ();
		SetUpIconActive ();
		SetNoticeActive ();
	}

	void SetUpIconActive()
	{
		foreach (var pet in Pet.datas.Values)
		{
			if (pet.canLevelUp)
			{
				up.SetActive (true);
				return;
			}
		}

		up.SetActive (false);
	}

	void SetNewIconActive()
	{
		foreach (int id in Pet.datas.Keys)
		{
			// Uses the same key as UIPetDetail.Show; a value of 0 means a pet not yet viewed.
			string key = string.Format ("PetNew{0}{1}", Global.userData.uid, id);
			if (PlayerPrefs.HasKey (key) && PlayerPrefs.GetInt (key) == 0)
			{
				newIcon.SetActive (true);
				return;
			}
		}

		newIcon.SetActive (false);
	}

	void SetNoticeActive()
	{
		// The bubble appears only before the first open, and only on island 1 or lower.
		notice.SetActive (!opened && Global.islandData.islandId <= 1);
	}

	void Hide()
	{
		HOTween.Kill (container);
		HOTween.To (container, Config.MainUITweenDuration, new TweenParms ()
			.Prop ("anchoredPosition", new Vector2 (160, 0))
			.OnComplete (OnTweenComplete));

		mVisible = false;
	}

	void OnTweenComplete()
	{
		// Skips deactivation if Show ran again while the slide-out was in progress.
		if (!mVisible)
		{
			container.gameObject.SetActive (false);
		}
	}
}
