/*
 * Drives a confirm dialog that shows a nickname and level. Show fills both texts, activates the
 * object, tweens its scale to one and sends WindowChange with HideBack as the close callback. Hide
 * plays the Popup hide coroutine and sends CloseWindow. Confirm and cancel run their callback
 * before Hide. Awake must find a Popup on the same object, since Show and Hide both read
 * popup.visible.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Holoville.HOTween;
using Spine.Unity;

public class AnotherSavePanel : MonoBehaviour
{
	public Text nickText;
	public Text levelText;
	public Button confirmButton;
	public Button cancelButton;
	public Button closeButton;
    public UnityAction OnCancel;
	public UnityAction OnConfirm;
	public UnityAction OnClose;
	public CanvasGroup canvasGroup;
    public SkeletonGraphic spineAni;

	private Popup popup;

	void Awake()
	{
		popup = gameObject.GetComponent<Popup>();
	}

    void OnEnable()
	{
		// Listeners are added here and removed in OnDisable, so enabling the panel again never
		// stacks a second copy.
		confirmButton.onClick.AddListener(OnConfirmClick);
		cancelButton.onClick.AddListener(OnCancelClick);
		// The close button shares OnCancelClick, so it fires OnCancel, not OnClose; OnClose runs
		// only through HideBack.
		closeButton.onClick.AddListener(OnCancelClick);
    }

	void OnDisable()
	{
		confirmButton.onClick.RemoveListener(OnConfirmClick);
		cancelButton.onClick.RemoveListener(OnCancelClick);
		closeButton.onClick.RemoveListener(OnCancelClick);
	}

	void OnConfirmClick()
	{
		if (OnConfirm != null)
		{
			OnConfirm();
		}

		Hide();
	}

	void OnCancelClick()
	{
		if (OnCancel != null)
		{
			OnCancel();
		}

		Hide();
	}

	public void Show(string nick, int level)
	{
		// A second Show while the popup is visible is ignored, so the texts keep their first
		// values.
		if (popup.visible)
		{
			return;
		}

		CoroutineProxy.Start(popup.Show(false));

		nickText.text = nick;
		levelText.text = level.ToString();

		gameObject.SetActive(true);
		canvasGroup.blocksRaycasts = true;

		// Kill stops any tween still running on this transform before the new scale tween starts.
		HOTween.Kill(transform);
		HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one));

		BackInfo back = new BackInfo(name);
		back.close = HideBack;
		EventCenter.Invoke("WindowChange", back);
	}

	public void Hide()
	{
		if (!popup.visible)
		{
			return;
		}

		StartCoroutine(popup.Hide(false));
		canvasGroup.blocksRaycasts = false;

		BackInfo back = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", back);
	}

	void HideBack()
	{
		if (OnClose != null)
		{
			OnClose();
		}

		Hide();
	}

	void OnHideComplete()
	{
		if (gameObject != null)
		{
			Destroy(gameObject);
		}
	}
}
