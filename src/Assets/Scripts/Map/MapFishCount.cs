/*
 * Shows the player's fish count and rolls it toward Global.userData.fishCount when "FishChanged"
 * fires. OnFishCountChanged sets a step of one twenty-fifth of the gap. Update applies one step
 * every third frame, then snaps to the target once it is within a step. OnEnable and "MapEnter"
 * snap straight to the target. UpdateFishNumPerDay separately totals per-day rewards and plays a
 * copy-and-fade effect on that label.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

/// <summary>
/// 地图鱼数的计数
/// </summary>
public class MapFishCount : MonoBehaviour {
	private const int maxFrameCount = 25;
	private Text text_fishCount;

	public Text text_fishNumPerDay;
	Animator animator;
	long delta;
	/// <summary>
	/// Starting from this value means a first real count differs and the setter writes the label.
	/// </summary>
	long mFishCount = -9999;

	void Awake() {
		text_fishCount = GetComponent<Text>();
		animator = GetComponent<Animator>();
		EventCenter.AddListener("MapEnter", OnMapEnter);
		EventCenter.AddListener("FishChanged", OnFishCountChanged);
	}

	void Update() {
		if(delta != 0 && Time.frameCount % 3 == 0) {
			// Example: going from 1000 to 1500 gives delta 20. After 24 steps the count is 1480,
			// the gap of 20 is at most one step, and it snaps to 1500. That is 25 updates, about
			// 75 frames.
			if(Mathf.Abs(fishCount - Global.userData.fishCount) <= Mathf.Abs(delta)) {
				delta = 0;
				animator.enabled = false;
				fishCount = Global.userData.fishCount;
			} else {
				fishCount += delta;
			}
		}
	}
		
	void OnEnable() {
		delta = 0;
		animator.enabled = false;
		fishCount = Global.userData.fishCount;
	}


	void OnDestroy() {
		EventCenter.RemoveListener("MapEnter", OnMapEnter);
		EventCenter.RemoveListener("FishChanged", OnFishCountChanged);
	}

	void OnMapEnter(object args) {
		animator.enabled = false;
		fishCount = Global.userData.fishCount;
	}

	void OnFishCountChanged(object args) {
		if(gameObject.activeInHierarchy) {
			// Integer division: a gap under 25 in either direction gives 0 and an immediate snap.
			// Negative gaps step downward.
			delta = (Global.userData.fishCount - fishCount) / maxFrameCount;
			if(delta == 0) {
				fishCount = Global.userData.fishCount;
			} else {
				animator.enabled = true;
			}
		}
	}

	/// <summary>
	/// 鱼的记数.
	/// </summary>
	/// <value>The fish count.</value>
	public long fishCount {
		get {
			return mFishCount;
		}
		set {
			// An unchanged value skips reformatting the label.
			if (mFishCount == value) {
				return;
			}
			mFishCount = value;
			text_fishCount.text = Utils.Format("{0:#,##0}", mFishCount);
		}
	}

	/// <summary>
	/// 更新鱼类的/day
	/// </summary>
	public IEnumerator UpdateFishNumPerDay() {
		int count = 0;
		var islands = MapManager.Instance.mapModel.IslandInfos;
		for(int i = 0; i < islands.Length; i++) {
			// Islands with level 0 or below add nothing. Others add the reward of the ship at
			// index level minus one.
			if(islands[i].CurrentlLevel > 0) { 
				count += islands[i].Ships[islands[i].CurrentlLevel - 1].Reward;
			}
		}
		text_fishNumPerDay.text = Utils.FormatNum(count);
		GameObject obj = Instantiate<GameObject>(text_fishNumPerDay.gameObject);
		obj.transform.SetParent(text_fishNumPerDay.transform, true);
		obj.transform.position = text_fishNumPerDay.transform.position;
		obj.transform.localScale = Vector3.one;
		// The original label is made transparent while the copy grows to 1.6 over 0.9 s. The
		// original color then returns and the copy grows to 2. The copy also fades out over 0.5 s
		// after a 0.9 s delay and is then destroyed.
		Color color0 = obj.GetComponent<Text>().color;
		Color color1 = color0;
		color0.a = 0;
		text_fishNumPerDay.color = color0;
		HOTween.To(obj.transform, 0.9f, new TweenParms().Prop("localScale", Vector3.one * 1.6f).OnComplete(() => {
			text_fishNumPerDay.color = color1;
			HOTween.To(obj.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one * 2f).Ease(EaseType.EaseOutCubic));
		}));
		HOTween.To(obj.GetComponent<Text>(), 0.5f, new TweenParms().Prop("color", color0).Delay(0.9f).Ease(EaseType.EaseOutQuad).OnComplete(() => {
			Destroy(obj);
		}));
		yield return 0;
	}
}
