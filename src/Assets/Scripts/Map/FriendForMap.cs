/*
 * Floats a group of friend head icons above a target transform and animates them between one-,
 * two- and three-icon layouts. Awake stores the three layout roots in friendGOs at index count
 * minus one. initfriendData binds the target, pops the scale and fills the HeadImage components.
 * ShowFriends then starts a coroutine chosen by people to fan the icons out, and ThreeToOne or
 * TowoToOne collapse them back. All transitions share the isWorking flag so only one runs at a
 * time. The CurrentFriendGO setter hides the previous root before showing the new one, and the
 * jiantou object pulses on its own loop from Start.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
/// <summary>
/// 地图好友。
/// </summary>
public class FriendForMap : MonoBehaviour {
	/// <summary>
	/// 1个好友的时节点。
	/// </summary>
	[SerializeField]
	GameObject oneFriendGO;
	/// <summary>
	/// 3个好友的时根节点。
	/// </summary>
	[SerializeField]
	GameObject threeFriendGO;
	/// <summary>
	/// 2个好友的时根节点。
	/// </summary>
	[SerializeField]
	GameObject twoFriendGO;
	/// <summary>
	/// 存贮每个节点
	/// </summary>
	GameObject[] friendGOs;
	/// <summary>
	/// 箭头。
	/// </summary>
	[SerializeField]
	GameObject jiantou;
	/// <summary>
	/// 当前父节点。
	/// </summary>
	GameObject CurrentFriendGO {
		get {
			return currentFriendGO;
		}
		set {
			// Hiding the previous root first means switching through this setter leaves only the
			// new root active.
			if (currentFriendGO!=null)
			{
				currentFriendGO.SetActive (false);
			}
			currentFriendGO = value;
			currentFriendGO.SetActive (true);
		}
	}
	GameObject currentFriendGO;
	[Range (0,3)]
	[SerializeField]
	int people;
	public int PeopleCount {
		get {
			return people;
		}
		set {
			people = value;
			if (people==0)
			{
			}
		}
	}
	Transform Target;
	/// <summary>
	/// 是否可以销毁自己
	/// </summary>
	bool canDestroySelf;

	/// <summary>
	/// Index equals friend count minus one, which is how initfriendData picks a layout root with
	/// friendGOs[PeopleCount-1].
	/// </summary>
	void Awake () {
		friendGOs = new GameObject[3];
		friendGOs [0] = oneFriendGO;
		friendGOs [1] = twoFriendGO;
		friendGOs [2] = threeFriendGO;
	}

	// Use this for initialization
	void Start () {
		currentFriendGO = oneFriendGO;
		CurrentFriendGO = oneFriendGO;
		oneFriendGO.SetActive (false);
		StartCoroutine (jiantouAnimation ());
	}

	void OnDestroy () {
		oneFriendGO = null;
		threeFriendGO = null;
		twoFriendGO = null;
		friendGOs = null;
		jiantou = null;
		currentFriendGO = null;
		Target = null;
		defaultHeadImage = null;
	}

	float height=0.25f;
	// Update is called once per frame
	void Update () {
		if (Target==null)
		{
			return;
		}
		// Re-placed every frame, height world units above the target, so the icons follow a moving
		// target.
		transform.position = Target.position+Vector3.up*height;
	}

	#region bezier
	float duration=0.15f;
	/// <summary>
	/// Shared by all four transitions and by ShowFriends. It is set before a coroutine starts and
	/// cleared at that coroutine's end.
	/// </summary>
	bool isWorking;
	public void ThreeToOne () {
		if (isWorking)
		{
			return;
		}
		isWorking=true;
		StartCoroutine (ThreeToOne_Coroutine());
	}

	void OneToThree () {
		if (isWorking)
		{
			return;
		}
		isWorking=true;
		StartCoroutine (OneToThree_Coroutine());
	}

	public void TowoToOne () {
		if (isWorking)
		{
			return;
		}
		isWorking=true;
		StartCoroutine (TwoToOne_Coroutine());
	}

	void OneToTwo () {
		if (isWorking)
		{
			return;
		}
		isWorking=true;
		StartCoroutine (OneToTwo_Coroutine());
	}

	void OneToOne () {
	}
	/// <summary>
	/// 变换为3个好友。
	/// </summary>
	/// <returns>The to three co.</returns>
	IEnumerator OneToThree_Coroutine() {
		yield return 0;
		CurrentFriendGO = threeFriendGO;

		// 沿用index特性，每连续的3个表示一次排序（按顺序）。顺序为左到右。特把图像倒序，见谅😅
		GameObject[] gos = new GameObject[3];
		// Children are read in reverse, so gos[0] is the last child. initfriendData uses the same
		// reversed mapping, so friend i ends up on gos[i].
		for (int i = 0; i < threeFriendGO.transform.childCount; i++) {
			gos [i] = threeFriendGO.transform.GetChild (threeFriendGO.transform.childCount - 1 - i).gameObject;
			gos [i].SetActive (false);

		}
		gos [0].SetActive(true);
		RectTransform rt0 = gos[0].GetComponent<RectTransform>();
		// Worked layout with duration 0.15: gos[0] slides from 0 to x = -115. After a 0.1 s wait,
		// gos[1] starts from gos[0]'s mid-tween position and slides to 0. After another 0.1 s,
		// gos[2] starts from gos[1]'s position and slides to x = +115. The tweens overlap so the
		// icons appear to peel off one another.
		rt0.localPosition=0*Vector3.left;
		HOTween.To(rt0,duration,new TweenParms().Prop("localPosition",115*Vector3.left));
		yield return new WaitForSeconds(duration-0.05f);
		gos [1].SetActive(true);
		RectTransform rt1 = gos[1].GetComponent<RectTransform>();
		// Reading rt0 while its tween is still running makes the second icon emerge from wherever
		// the first one currently is.
		rt1.localPosition=rt0.localPosition;
		HOTween.To(rt1,duration,new TweenParms().Prop("localPosition",0*Vector3.left));
		yield return new WaitForSeconds(duration-0.05f);
		gos [2].SetActive(true);
		RectTransform rt2 = gos[2].GetComponent<RectTransform>();
		rt2.localPosition=rt1.localPosition;
		HOTween.To(rt2,duration,new TweenParms().Prop("localPosition",-115*Vector3.left));
		yield return new WaitForSeconds(duration-0.05f);
		isWorking=false;
	}

	/// <summary>
	/// 变换为1个好友。
	/// </summary>
	/// <returns>The to three co.</returns>
	IEnumerator ThreeToOne_Coroutine() {
		yield return 0;
		// 沿用index特性，每连续的3个表示一次排序（按顺序）。顺序为左到右。特把图像倒序，见谅😅
		GameObject[] gos = new GameObject[3];
		for (int i = 0; i < threeFriendGO.transform.childCount; i++) {
			gos [i] = threeFriendGO.transform.GetChild (threeFriendGO.transform.childCount - 1 - i).gameObject;
		}
		RectTransform rt2 = gos[2].GetComponent<RectTransform>();
		RectTransform rt1 = gos[1].GetComponent<RectTransform>();
		RectTransform rt0 = gos[0].GetComponent<RectTransform>();
		// The reverse of the fan-out: each outer icon slides onto its inner neighbour and is
		// hidden 0.1 s later. The last icon returns to 0, and then the one-friend root is shown
		// again.
		HOTween.To(rt2,duration,new TweenParms().Prop("localPosition",rt1.localPosition));
		yield return new WaitForSeconds(duration-0.05f);
		gos [2].SetActive(false);
		HOTween.To(rt1,duration,new TweenParms().Prop("localPosition",rt0.localPosition));
		yield return new WaitForSeconds(duration-0.05f);
		gos [1].SetActive(false);
		HOTween.To(rt0,duration,new TweenParms().Prop("localPosition",0*Vector3.left));
		yield return new WaitForSeconds(duration-0.05f);
		gos [0].SetActive(false);
		CurrentFriendGO = oneFriendGO;
		isWorking = false;
	}

	IEnumerator OneToTwo_Coroutine() {
		yield return 0;
		CurrentFriendGO = twoFriendGO;
		// 沿用index特性，每连续的3个表示一次排序（按顺序）。顺序为左到右。特把图像倒序，见谅😅
		GameObject[] gos = new GameObject[2];
		for (int i = 0; i < twoFriendGO.transform.childCount; i++) {
			gos [i] = twoFriendGO.transform.GetChild (twoFriendGO.transform.childCount - 1 - i).gameObject;
			gos [i].SetActive (false);
		}
		gos [0].SetActive(true);
		RectTransform rt0 = gos[0].GetComponent<RectTransform>();
		rt0.localPosition=Vector3.zero;
		// Both icons split from the centre to x = ±65 at the same time. isWorking is cleared
		// without waiting for these tweens, so another transition may begin while they are still
		// moving.
		HOTween.To(rt0,duration,new TweenParms().Prop("localPosition",65*Vector3.left));
		gos [1].SetActive(true);
		RectTransform rt1 = gos[1].GetComponent<RectTransform>();
		rt1.localPosition=Vector3.zero;
		HOTween.To(rt1,duration,new TweenParms().Prop("localPosition",-65*Vector3.left));
		isWorking=false;
	}

	/// <summary>
	/// 变换为1个好友。
	/// </summary>
	/// <returns>The to three co.</returns>
	IEnumerator TwoToOne_Coroutine() {
		yield return 0;
		// 沿用index特性，每连续的3个表示一次排序（按顺序）。顺序为左到右。特把图像倒序，见谅😅
		GameObject[] gos = new GameObject[3];
		for (int i = 0; i < twoFriendGO.transform.childCount; i++) {
			gos [i] = twoFriendGO.transform.GetChild (twoFriendGO.transform.childCount - 1 - i).gameObject;
		}
		RectTransform rt1 = gos[1].GetComponent<RectTransform>();
		RectTransform rt0 = gos[0].GetComponent<RectTransform>();
		// Both icons slide back to the centre. The coroutine waits the full duration before hiding
		// them and restoring the one-friend root.
		HOTween.To(rt1,duration,new TweenParms().Prop("localPosition",0*Vector3.left));
		HOTween.To(rt0,duration,new TweenParms().Prop("localPosition",0*Vector3.left));
		yield return new WaitForSeconds(duration);
		gos [1].SetActive(false);
		gos [0].SetActive(false);
		CurrentFriendGO = oneFriendGO;
		isWorking = false;
	}

	/// <summary>
	/// 显示好友们。
	/// </summary>
	public void ShowFriends() {
		// Calls made during a transition are dropped, not queued. A count of 1 calls OneToOne,
		// which has no body, so the single root stays as it is.
		if (isWorking)
		{
			return;
		}
		switch(people){
		case 0:// 这种情况不出现
			break;
		case 1:
			OneToOne ();
			break;
		case 2:
			OneToTwo ();
			break;
		case 3:
			OneToThree ();
			break;
		default:
			break;
		}
	}
	#endregion

	IEnumerator jiantouAnimation () {
		// Pulses jiantou to 1.2 scale over 0.4 s, then to 0.7 over 0.4 s, giving a 0.8 s cycle for
		// as long as the coroutine lives.
		while (true) {
			if (jiantou==null)
			{
				yield return 0;
			}
			HOTween.To(jiantou.transform,0.4f,new TweenParms().Prop("localScale",Vector3.one*1.2f));
			yield return new WaitForSeconds(0.4f);
			HOTween.To(jiantou.transform,0.4f,new TweenParms().Prop("localScale",Vector3.one*0.7f));
			yield return new WaitForSeconds(0.4f);
		}
	}

	Texture defaultHeadImage;

	public IEnumerator initfriendData(FriendInfo[] friends,Transform target) {
		// Passing the current target again returns at once, so the friend data is not refilled for
		// a target that is already bound.
		if (Target==target)
		{
			yield break;
		}
		Target = target;
		// Kill stops any earlier scale tween on this transform. The scale then grows tenfold, from
		// 0.0001 to 0.001, over 0.3 s.
		transform.localScale = Vector3.one*0.0001f;
		HOTween.Kill(transform);
		HOTween.To(transform,0.3f,new TweenParms().Prop("localScale",Vector3.one*0.001f));
		if (friends.Length>0)
		{
			CurrentFriendGO = oneFriendGO;
			jiantou.SetActive(true);
		}
		else
		{
			// With an empty friend array the current root is hidden and nothing else changes;
			// jiantou keeps its previous active state.
			if (CurrentFriendGO!=null)
			{
				CurrentFriendGO.SetActive(false);
			}
			yield break;
		}
		PeopleCount = friends.Length;
		// With several friends, the collapsed one-friend root shows the first friend's head and
		// jiantou stays visible. With exactly one friend, jiantou is hidden.
		if (PeopleCount>1)
		{
			// The HeadImage sits two levels down: child 0 of the root, then child 0 of that.
			if (friendGOs[0].transform.GetChild(0).GetChild(0).GetComponent<HeadImage>()!=null)
			{
				friendGOs[0].transform.GetChild(0).GetChild(0).GetComponent<HeadImage>().SetHead(friends[0].Cur_pic,friends[0].Fb_pic);
			}
		}
		else if(PeopleCount==1)
		{
			jiantou.SetActive(false);
		}
		// Fills the root chosen by count. For three friends, friend 0 goes to child 2, friend 1 to
		// child 1 and friend 2 to child 0. The loop stops at the first child checked that has no
		// HeadImage.
		for (int i = 0; i < PeopleCount; i++) {
			if (friendGOs[PeopleCount-1].transform.GetChild(i).GetChild(0).GetComponent<HeadImage>()==null)
			{
				break;
			}
			friendGOs[PeopleCount-1].transform.GetChild(PeopleCount-1-i).GetChild(0).GetComponent<HeadImage>().SetHead(friends[i].Cur_pic,friends[i].Fb_pic);
		}
		canDestroySelf = true;
		yield return 0;
	}
}
