/*
 * Setting data fills in the name, crown and avatar. Show pops the container in with a scale tween,
 * and Hide shrinks it, deactivating it only when that tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

// 偷钱时一个被偷者的头像、昵称和 CashKing 皇冠
public class StealUser : MonoBehaviour
{
	public Transform container;
	public Text nick;
	public GameObject crown;

	private Vector3 showScale;

	private void Awake()
	{
		showScale = container.localScale;
		container.gameObject.SetActive(false);
	}

	public StealData data
	{
		set
		{
			bool old = container.gameObject.activeSelf;
			// The container is activated for the broadcast, since inactive objects get no
			// messages, and then restored to its earlier state.
			container.gameObject.SetActive(true);
			nick.text = value.name;
			crown.SetActive(value.cashKing);
			// A head of 3 gives the path head/3; a head of 0 or less uses the platform avatar URL.
			gameObject.BroadcastMessage("updateData", Utils.Hash("head", value.head > 0 ? "head/" + value.head : value.platformHeadURL));
			container.gameObject.SetActive(old);
		}
	}

	public void Show()
	{
		HOTween.Kill(container);
		container.localScale = Vector3.zero;
		container.gameObject.SetActive(true);
		HOTween.To(container, 0.3f, new TweenParms().Prop("localScale", showScale).Ease(EaseType.EaseOutBack));
	}

	public void Hide()
	{
		if(!container.gameObject.activeSelf)
		{
			return;
		}
		HOTween.Kill(container);
		HOTween.To(container, 0.3f, new TweenParms().Prop("localScale", Vector3.zero).OnComplete(OnHideComplete));
	}

	private void OnHideComplete()
	{
		container.gameObject.SetActive(false);
	}
}
