/*
 * Drives a hold-to-charge cannon shot. While the pointer is held, Click swings the needle along a
 * repeating curve and tracks the hold time. On release it reports the resulting zone, then Shoot
 * plays the firing animation, launches the shell, waits for it to land and fades the dial. onShoot
 * and OnHandle block a new shot until the current one finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using Holoville.HOTween;
using System.Collections.Generic;

public class DungeonAttackController : MonoBehaviour {

	/// 降低速度时间
	const float linearSubTime = 0.15f;

	/// 提高速度时间
	const float linearAddTime = 0.55f;

	/// 峰值
	const float peakValue = 2.0f;

	[SerializeField]
	RectTransform pointer;

	[SerializeField]
	RectTransform dial;

	[SerializeField]
	RectTransform circle;

	[SerializeField]
	GameObject shell;

	[SerializeField]
	GameObject cannonShootEffect;

	// 起始角度
	float startAngle = -90.0f;

	float holdTime;//点按时间

	/// <summary>
	/// Maps curve from -1..1 onto 0..1: a 0 s hold gives 0, and a 0.55 s hold hits the top of the
	/// falling branch and gives 1.
	/// </summary>
	float zone { 
		get {
			return (curve (holdTime) + 1) / 2;
		}
	}

	public SkeletonGraphic cannonAni;


	bool onShoot = false;
	bool OnHandle = false;

	// 半周
	float period;

	void Awake() {
		// One cycle is 0.55 s rising plus 0.15 s falling, 0.7 s in all, after which curve repeats.
		period = linearAddTime + linearSubTime;
		shell.gameObject.SetActive (false);	
		cannonShootEffect.SetActive(false);
	}

	void OnEnable() {
		cannonAni.ChangeAnimation ("huxi",true,1.0f);
	}

	public void Handle() {
		// With no shells left, the quick-buy prompt opens instead of charging.
		if (DungeonData.dataBase.shellNum <= 0){
			QuickBuyProp.BuyShell();
			return;
		}

		// A charge starts only when no press or shot is in progress and both battle time and
		// remaining HP are above zero.
		if(!OnHandle && !onShoot && DungeonSceneManager.mInstance.BattleRemainTime>0 && DungeonData.dataBase.joinRemainHp>0) {
			OnHandle = true;
			StartCoroutine (Click ());
		}
	}

	public void PointUp(){
		OnHandle = false;
	}

	IEnumerator HoldAni(){
		cannonAni.ChangeAnimation ("press",false,1.0f);

		Spine.Animation ani = cannonAni.SkeletonData.FindAnimation (cannonAni.startingAnimation);
		if (ani == null)
			yield break;
		yield return new WaitForSeconds (ani.Duration);

		yield return new WaitForEndOfFrame ();

		// If Shoot has already switched to the firing animation, the press loop is skipped.
		if (cannonAni.startingAnimation == "dapao")
			yield break;

		cannonAni.ChangeAnimation ("press_loop",true,1.0f);
	}

	IEnumerator Click() {

		onShoot = true;

		// 初始位置
		Image pointerImg = pointer.GetComponent<Image> ();
		Image circleImg = circle.GetComponent<Image> ();
		Image dialImg = dial.GetComponentInChildren<Image> ();
		Color col = pointerImg.color;
		col.a = 1 ;

		Color colDial = dialImg.color;
		colDial.a = 1;

		Color colCircle = circleImg.color;
		colCircle.a = 1;

		HOTween.Kill (pointerImg);
		HOTween.Kill (dialImg);
		HOTween.Kill (circleImg);
		HOTween.To (dialImg, 0.3f, "color", colDial);
		HOTween.To (pointerImg, 0.3f, "color", col);
		HOTween.To (circleImg, 0.3f, "color", colCircle);

		StartCoroutine (HoldAni ());

		float time = Time.time;
		while (OnHandle) {
			holdTime = Time.time - time;
			// The needle angle is -90 times curve, so it sweeps from 90 degrees at curve -1 to -90
			// at curve 1.
			pointer.localEulerAngles = Vector3.forward * startAngle * curve (Time.time - time);
			yield return null;
		}
		col.a = 0;

		EventCenter.Invoke ("DungeonShoot", zone);

		// 发射炮弹
		yield return Shoot();

		onShoot = false;
	}

	IEnumerator Shoot() {

		// 等待按压退出动画
		while(cannonAni.startingAnimation == "press") {
			yield return null;
		}

		yield return new WaitForEndOfFrame ();
		cannonAni.ChangeAnimation ("dapao",false,1.0f);

		Spine.Animation ani = cannonAni.SkeletonData.FindAnimation (cannonAni.startingAnimation);
		if (ani == null)
			yield break;
		// Effect and sound trigger 30% into the firing animation; turning the effect off then on
		// restarts it if still active.
		yield return new WaitForSeconds (ani.Duration * 0.30f);
		cannonShootEffect.gameObject.SetActive (false);	
		cannonShootEffect.gameObject.SetActive (true);
		DungeonSceneManager.mInstance.ShootAudio ();

		// 发射炮弹
		shell.gameObject.SetActive (false);	
		shell.gameObject.SetActive (true);
		Vector3 mPos = Vector3.zero;

		yield return DungeonSceneManager.mInstance.SetBossLayer();

		// The shell's first child stays active in flight; mPos keeps its last position before the
		// child turns off, sent as the impact point.
		while(shell.transform.GetChild(0).gameObject.activeSelf){
			mPos = shell.transform.position;
			yield return null;
		}

		cannonShootEffect.gameObject.SetActive(false);
		shell.gameObject.SetActive (false);

		// Reactivates the child so the next shot starts with it visible.
		shell.transform.GetChild (0).gameObject.SetActive (true);

		// 重置指针位置
		Image pointerImg = pointer.GetComponent<Image> ();
		Color col = pointerImg.color;
		col.a = 0;
		HOTween.Kill (pointerImg);
		HOTween.To (pointerImg, 0.5f, "color", col);

		Image circleImg = circle.GetComponent<Image> ();
		Color colCircle = circleImg.color;
		colCircle.a = 0;
		HOTween.Kill (circleImg);
		HOTween.To (circleImg, 0.5f, "color", colCircle);

		Image dialImg = dial.GetComponent<Image> ();
		Color colDial = dialImg.color;
		colDial.a = 0;
		HOTween.Kill (dialImg);
		HOTween.To (dialImg, 0.5f, "color", colDial);

		yield return new WaitForEndOfFrame ();
		//至少1帧

		cannonAni.ChangeAnimation ("huxi",true,1.0f);

		Hashtable ht = new Hashtable ();
		ht.Add ("zone", zone);
		ht.Add ("pos",mPos);
		EventCenter.Invoke ("DungeonShellBomb",ht);
	}

	// 获取当前偏移量
	float curve(float inputX) {
		// Rising: -1 at cycle start, about 0.88 at 0.55 s. Falling: linear from 1 to -1 over 0.15
		// s, e.g. 0.625 s gives 1 - 0.075*13.33 = 0.
		if (inputX % period < linearAddTime) {
			// 提速阶段
			return -1 + Mathf.Pow(inputX % period, 1.3f) * (2 / Mathf.Pow(linearAddTime, 1.2f));
		} else {
			// 降速阶段
			float dis = inputX % period - linearAddTime;
			return 1 + dis * -(peakValue / linearSubTime);
		}
	}
}
