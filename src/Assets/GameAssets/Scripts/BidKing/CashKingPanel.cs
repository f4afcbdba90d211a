/*
 * Animates a copy of a player's head from its place in another view to a panel that shows the cash
 * king's name and money. OnSteal fills the texts and hides the border; CopyHead copies the source
 * sprite, places the copy over the source, and runs a timed series of tweens before showing the
 * popup. Update keeps the copy's sprite matched to the source. Hide fades the panel, hides the
 * popup and turns the source head back on.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine.UI;

public class CashKingPanel : MonoBehaviour 
{
	public CanvasGroup canvasGroup;
	public Transform content;
	public Transform headContainer;
	public Image head;
	public Image border;
	public Image crown;
	public Text nick;
	public Text money;

	private Popup popup;
	private Vector3 headLocalPosition;
	private Vector3 headContainerScale;
	private Image sourceHead;
	
	[SerializeField]
	private float mBorderAlpha = 1;

	private void Awake()
	{
        popup = GetComponentInChildren<Popup>();
		// The 1 second show duration is also used as the length of the final head tween in
		// CopyHead.
		popup.independent = true;
		popup.showDuration = popup.hideDuration = 1f;
		gameObject.SetActive(false);
		canvasGroup.alpha = 0;
		// The container's starting scale, and its starting position recorded in Start, are where
		// CopyHead's last tween returns the head.
		headContainerScale = headContainer.localScale;
	}

	private void Start()
	{
		headLocalPosition = headContainer.localPosition;
	}

	private void Update()
	{
		// Whenever the source sprite changes, the copy is rounded again for its image type and
		// takes the new sprite.
		if(sourceHead != null && sourceHead.sprite != head.sprite)
		{
			ImgUtils img = head.GetComponent<ImgUtils>();
			img.RoundImage(img.IsNormalUV(sourceHead.sprite) ? UserImageType.Facebook : UserImageType.System);
			head.sprite = sourceHead.sprite;
		}
	}

	public void OnSteal()
	{
		head.gameObject.SetActive(false);
		gameObject.SetActive(true);
		// The head container is moved to the panel root while it animates, and Hide puts it back
		// under the popup.
		headContainer.SetParent(transform);
		// The border and crown start invisible, and CopyHead fades them in.
		borderAlpha = 0;

		nick.text = Global.wheelData.cashKing.name;
		money.text = Utils.FormatNum(Global.wheelData.cashKing.money);
	}
	
	public IEnumerator CopyHead(GameObject go)
	{
		// Waits for the end of the frame before reading the source's sprite and position.
		yield return new WaitForEndOfFrame();
		sourceHead = go.GetComponent<Image>();
		if(sourceHead.sprite != null)
		{
			ImgUtils imgUtil = head.GetComponent<ImgUtils>();
			imgUtil.RoundImage(imgUtil.IsNormalUV(sourceHead.sprite) ? UserImageType.Facebook : UserImageType.System);
			head.sprite = sourceHead.sprite;
		}
		
		// The source rect is converted into the container's parent space and made square using the
		// longer side.
		Rect headRect = UIUtils.WorldSpaceToUISpace(sourceHead.transform as RectTransform, headContainer.parent);
		float headRange = Mathf.Max(headRect.width, headRect.height);
		headRect.height = headRange;
		headRect.width = headRange;

		// Example: a 60x80 source becomes 80x80, and with a head width of 160 the scale is 0.5.
		Vector3 headScale = headRect.width / ((RectTransform)head.transform).sizeDelta.x * Vector3.one;
		
		headContainer.localPosition = headRect.center;
		headContainer.localScale = headScale;
		head.gameObject.SetActive(true);
		sourceHead.gameObject.SetActive(false);

        float showPanelDelay = 3f;

		// Timeline: from 0.3s the head moves by (50,-100) and grows 1.5 times over 0.5s, the
		// border fades in from 1.5s to 2.5s, the popup opens at 3s, and from 3.7s the head returns
		// to its stored place over 1s.
		HOTween.To(headContainer, 0.5f, new TweenParms()
		           .Prop("localPosition", headContainer.localPosition + new Vector3(50, -100))
		           .Ease(EaseType.EaseOutExpo)
		           .Prop("localScale", headScale * 1.5f)
		           .Delay(0.3f));

		HOTween.To(this, 1f, new TweenParms()
		           .Prop("borderAlpha", 1)
		           .Delay(1.5f));
		
		HOTween.To(headContainer, popup.showDuration, new TweenParms()
		           .Prop("localPosition", headLocalPosition)
		           .Prop("localScale", headContainerScale)
		           .Ease(EaseType.EaseOutExpo)
		           .Delay(showPanelDelay + 0.7f));
		
		Show(showPanelDelay);
	}

	public void Show(float delay = 0)
	{
		gameObject.SetActive(true);
		CoroutineProxy.Start(ShowInteral(delay));
	}
	
	private IEnumerator ShowInteral(float delay)
	{
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		// The object is turned on again after the delay, in case it was turned off during the
		// wait.
		gameObject.SetActive(true);
		CoroutineProxy.Start(popup.Show(false));
	}
	
	public void OnSelect()
	{
		CoroutineProxy.Start(Hide());
	}
	
	public void OnStealSelectShow()
	{
		HOTween.To(canvasGroup, 0.5f, new TweenParms().Prop("alpha", 1));
	}
	
	private IEnumerator Hide()
	{
		HOTween.To(canvasGroup, 0.5f, new TweenParms().Prop("alpha", 0));

		headContainer.SetParent(popup.transform);
		yield return popup.Hide(false);

		// The source head, hidden in CopyHead, is shown again.
		if(sourceHead != null)
		{
			sourceHead.gameObject.SetActive(true);
		}
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// HOTween finds this property by its name "borderAlpha", and the setter applies the value to
	/// both the crown and the border.
	/// </summary>
	public float borderAlpha 
	{
		get
		{
			return mBorderAlpha;
		}
		set
		{
			if(mBorderAlpha == value) return;
			mBorderAlpha = value;
			UIUtils.SetAlpha(crown, mBorderAlpha);
			UIUtils.SetAlpha(border, mBorderAlpha);
		}
	}
}
