/*
 * Confirmation popup for skipping the guide. It is loaded from its asset on the first Show, then
 * reused through a static instance. Confirming hides the popup with input locked and then asks the
 * guide server to skip; Cancel only hides it.
 */
using System;
using System.Collections;
using UnityEngine;

public class SkipConfirm : MonoBehaviour
{
	private static SkipConfirm mInstance;

	private static GameAssetRequest request;

	public Popup popup;

	public static IEnumerator Show()
	{
		if (mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("SmallFunction/SkipConfirm");
			yield return request;
			GameObject go = UnityEngine.Object.Instantiate<GameObject>(request.asset as GameObject);
			mInstance = go.GetComponent<SkipConfirm>();
		}
		mInstance.ShowInternal();
		yield break;
	}

	private void ShowInternal()
	{
		if (!this.popup.visible)
		{
			CoroutineProxy.Start(this.popup.Show(false));
		}
	}

	public void OnSkip()
	{
		CoroutineProxy.Start(this.Skip());
	}

	private IEnumerator Skip()
	{
		Global.locked = true;
		yield return this.popup.Hide(false);
		Global.locked = false;
		yield return GuideServer.SkipGuide();
		yield break;
	}

	public void OnCancel()
	{
		base.StartCoroutine(this.popup.Hide(false));
	}

	private void OnDestroy()
	{
		// Releases the prefab asset loaded in Show.
		request.Unload();
	}
}
