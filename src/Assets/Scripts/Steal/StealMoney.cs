/*
 * SetMoney and SetExtraMoney store the amounts. Play, run as a coroutine, writes them into the
 * labels, scales the container in, holds it for one second and then shrinks it out, so callers can
 * yield until the whole show ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;

// 偷钱岛上方的金额：被选中的岛 collect 为 true，金额飞走；其他岛的金额只显示后收起
public class StealMoney : MonoBehaviour
{
	public Transform container;
	public Text money;
	public Text extraMoney;
	public GameObject cashKing;

	private long mMoney;
	private int mExtraMoney;
	/// <summary>
	/// The Inspector scale and position, saved before the container is hidden so that each Play
	/// starts from them.
	/// </summary>
	private Vector3 showScale;
	private Vector3 showPosition;

	private void Awake()
	{
		showScale = container.localScale;
		showPosition = container.localPosition;
		container.gameObject.SetActive(false);
	}

	public void SetMoney(long value)
	{
		mMoney = value;
	}

	public void SetExtraMoney(int value)
	{
		mExtraMoney = value;
	}

	public IEnumerator Play(bool collect, bool isCashKing)
	{
		money.text = "$" + Utils.FormatNum(mMoney);
		extraMoney.text = "+$" + Utils.FormatNum(mExtraMoney);
		extraMoney.gameObject.SetActive(mExtraMoney > 0);
		cashKing.SetActive(isCashKing);

		// Kills any unfinished tween so that a replay does not fight the old one.
		HOTween.Kill(container);
		container.localPosition = showPosition;
		container.localScale = Vector3.zero;
		container.gameObject.SetActive(true);
		yield return HOTween.To(container, 0.3f, new TweenParms().Prop("localScale", showScale).Ease(EaseType.EaseOutBack)).WaitForCompletion();
		yield return new WaitForSeconds(1f);

		TweenParms parms = new TweenParms().Prop("localScale", Vector3.zero);
		if(collect)
		{
			// The container rises two units while it shrinks; the next Play puts it back in place.
			parms.Prop("localPosition", showPosition + Vector3.up * 2f);
		}
		yield return HOTween.To(container, 0.5f, parms).WaitForCompletion();
		container.gameObject.SetActive(false);
	}
}
