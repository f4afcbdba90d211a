/*
 * Popup for choosing a nickname and a head picture. Initialize must finish before Show, because it
 * loads the prefab from Resources and instantiates it once. ShowInternal opens the popup, resets
 * head to 0, fills the input from the current nick and starts HeadAnimation. HeadAnimation steps
 * through the heads until the last index, or until the player presses previous or next. OnSave
 * writes the chosen head and the trimmed nick into Global.userData.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChangeNickPanel : MonoBehaviour 
{
	private static ChangeNickPanel mInstance;
	public InputField inputField;
	public Text placeholder;
	private int totalCount;
	private int mHead;
	private bool stopAnimation;

	private Popup popup;

	void Awake()
	{
		popup = GetComponentInChildren<Popup>();
	}

	public static IEnumerator Initialize()
	{
		if (mInstance == null)
		{
			ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/NewbieGuide/ChangeNickPanel");
			
			yield return request;
			
			GameObject prefab = request.asset as GameObject;
			
			GameObject go = Object.Instantiate(prefab) as GameObject;
			
			mInstance = go.GetComponent<ChangeNickPanel>();
		}
	}

	public static GameObject Show()
	{
		if (mInstance != null)
		{
			mInstance.StartCoroutine(mInstance.ShowInternal());

			return mInstance.gameObject;
		}

		return null;
	}

	public IEnumerator ShowInternal()
	{
		totalCount = Global.assets.heads.Length - 3;

		yield return popup.Show(false);

		// If mHead is already 0, the setter returns early and no updateData is broadcast for this
		// reset.
		head = 0;
		placeholder.text = Global.userData.nick;
		inputField.text = Global.userData.nick;
		stopAnimation = false;
		StartCoroutine(HeadAnimation());
	}

	public IEnumerator HeadAnimation()
	{
	    while (true)
	    {
	        yield return new WaitForSeconds(0.05f);

	        // Stepping every 0.05 seconds, the animation stops at totalCount without wrapping, or
	        // as soon as a manual choice sets stopAnimation.
	        if (stopAnimation || head == totalCount)
	        {
	            break;
	        }

	        head++;
	    }
	}

	public void PreviousHead()
	{
		stopAnimation = true;
		head--;
	}

	public void NextHead()
	{
		stopAnimation = true;
		head++;
	}

	public void OnSave()
	{
		string text = inputField.text.Trim();

		// An empty or whitespace-only entry keeps the current nick.
		if (string.IsNullOrEmpty(text))
		{
			text = Global.userData.nick;
		}

		Global.userData.head = mHead;
		Global.userData.nick = text;

		StartCoroutine(popup.Hide(false));
	}

	private int head
	{
		get 
		{ 
			return mHead; 
		}
		
		set 
		{
			// Indexes wrap: with totalCount 5, PreviousHead at 0 gives 5 and NextHead at 5 gives
			// 0.
			if (value < 0)
			{
				value = totalCount;
			}
			else if (value > totalCount)
			{
				value = 0;
			}
			
			if (mHead == value)
			{
				return;
			}
			
			mHead = value;
			
			// Children are notified only while the popup is active; a change made while it is
			// inactive only updates mHead.
			if (popup.gameObject.activeSelf)
			{
				BroadcastMessage("updateData", Utils.Hash("head", "head/" + mHead));
			}
		}
	}
}
