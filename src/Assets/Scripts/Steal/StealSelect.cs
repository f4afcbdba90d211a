/*
 * A single instance is loaded and created on the first static Show. Show then reveals the buttons
 * one at a time, half an IslandButton.showDuration apart. Hide cancels that reveal and hides all
 * the buttons, and Destroy removes the instance.
 */
using UnityEngine;
using System.Collections;

// 偷钱时三个岛上的选择按钮，点击由 IslandButton 发出 "IslandButtonClick"
public class StealSelect : MonoBehaviour
{
	[SerializeField]
	public IslandButton[] buttons = new IslandButton[3];

	private static StealSelect mInstance;
	/// <summary>
	/// Static so that OnDestroy can unload the asset that Show loaded.
	/// </summary>
	private static GameAssetRequest request;

	private bool mVisible;
	private Coroutine showRoutine;

	void Awake()
	{
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].index = i;
		}
	}

	void OnDestroy()
	{
		request.Unload();
	}

	public static IEnumerator Show()
	{
		// A destroyed instance compares equal to null, so after Destroy the prefab is loaded
		// again.
		if(mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("Steal/StealSelect");
			yield return request;

			GameObject go = Instantiate(request.asset as GameObject);
			go.name = "StealSelect";
			mInstance = go.GetComponent<StealSelect>();
		}

		mInstance.ShowInternal();
	}

	private void ShowInternal()
	{
		// Repeat calls while the buttons are shown do nothing.
		if(mVisible) return;

		mVisible = true;
		showRoutine = StartCoroutine(ShowCoroutine());
	}

	IEnumerator ShowCoroutine()
	{
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].Show();
			yield return new WaitForSeconds(IslandButton.showDuration * 0.5f);
		}
		showRoutine = null;
	}

	public static void Hide()
	{
		if(mInstance != null)
		{
			mInstance.HideInternal();
		}
	}

	public static void Destroy()
	{
		if(mInstance != null)
		{
			Destroy(mInstance.gameObject);
		}
	}

	private void HideInternal()
	{
		if(!mVisible) return;

		mVisible = false;
		// Stops a running reveal so that no button appears after Hide.
		if(showRoutine != null)
		{
			StopCoroutine(showRoutine);
			showRoutine = null;
		}
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].Hide(true);
		}
	}
}
