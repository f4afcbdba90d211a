/*
 * Shows the player's money with thousands separators and counts up or down to each new value.
 * OnMoneyChanged sets a step of one 25th of the gap, and Update applies one step every third frame
 * until the gap is within one step, then snaps and stops the animator. Example: 1000 to 1600 gives
 * a step of 24, about 25 steps or 75 frames. A gap under 25 gives a step of 0, so the value is set
 * at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainUIMoney : MonoBehaviour {
	private const int maxFrameCount = 25;

	private Text text;
	private Animator animator;

	private long mMoney;
	private long money {
		set {
			// Skips rebuilding the formatted text when the value has not changed.
			if(mMoney == value) return;
			mMoney = value;
			text.text = Utils.Format("{0:#,##0}", mMoney);
		}
		get { return mMoney; }
	}
	private long delta = 0;

	private void Awake() {
		text = GetComponent<Text>();
		animator = GetComponent<Animator>();
		EventCenter.AddListener("GameStart", OnGameStart);
		EventCenter.AddListener("MoneyChanged", OnMoneyChanged);
	}

	private void Update() {
		if(delta != 0 && Time.frameCount % 3 == 0) {
			if(Mathf.Abs(money - Global.userData.money) <= Mathf.Abs(delta)) {
				delta = 0;
				animator.enabled = false;
				money = Global.userData.money;
			} else {
				money += delta;
			}
		}
	}

	private void OnEnable() {
		delta = 0;
		animator.enabled = false;
		money = Global.userData.money;
	}

	private void OnDestroy() {
		EventCenter.RemoveListener("GameStart", OnGameStart);
		EventCenter.RemoveListener("MoneyChanged", OnMoneyChanged);
	}

	private void OnGameStart(object args) {
		animator.enabled = false;
		money = Global.userData.money;
	}

	private void OnMoneyChanged(object args) {
		// Changes that arrive while inactive are ignored; OnEnable resyncs the display to the
		// current money.
		if(!gameObject.activeInHierarchy) {
			return;
		}
		delta = (Global.userData.money - money) / maxFrameCount;
		if(delta == 0) {
			money = Global.userData.money;
			return;
		}
		animator.enabled = true;
	}

}
