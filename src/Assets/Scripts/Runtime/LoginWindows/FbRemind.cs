/*
 * Shows a reminder popup with confirm and cancel buttons. Show returns early when there is no
 * Popup or it is already visible. Otherwise _Show waits for the end of the frame, then starts the
 * Spine animation, activates the object, enables raycasts, shows the popup and sends WindowChange
 * with HideBack as the close callback. Each button runs its callback and then Hide, which sends
 * CloseWindow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Holoville.HOTween;
using Spine.Unity;

public class FbRemind : MonoBehaviour
{
	public CanvasGroup fbRemind;
	public Button confirmButton;
	public Button cancelButton;
	
	public UnityAction OnCancel;
	public UnityAction OnConfirm;
	public UnityAction OnClose;

	private Popup popup;
	public SkeletonGraphic spineAni;

	void Awake()
	{
		popup = gameObject.GetComponent<Popup>();
	}

    void OnEnable()
	{
		// This listener pair is mirrored in OnDisable, so enabling twice never doubles a click.
		confirmButton.onClick.AddListener(OnConfirmClick);
		cancelButton.onClick.AddListener(OnCancelClick);
    }

	void OnDisable()
	{
		confirmButton.onClick.RemoveListener(OnConfirmClick);
		cancelButton.onClick.RemoveListener(OnCancelClick);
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

	public void Show()
	{
		if (popup == null || popup.visible) 
		{
			return;
		}

		CoroutineProxy.Start(_Show());
	}

	IEnumerator _Show()
	{
		yield return new WaitForEndOfFrame();

		spineAni.ChangeAnimation("animation", true, 1f);
		gameObject.SetActive(true);
		fbRemind.blocksRaycasts = true;

		HOTween.Kill(transform);
		CoroutineProxy.Start(popup.Show(false));

		BackInfo back = new BackInfo(name);
		back.close = HideBack;
		EventCenter.Invoke("WindowChange", back);
	}

	public void Hide()
	{
		// Unlike Show, Hide does not check popup for null, so Awake must have found a Popup.
		if (!popup.visible)
		{
			return;
		}

		StartCoroutine(popup.Hide(false));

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
