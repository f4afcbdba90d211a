/*
 * One claimable row in the reward list. Get asks the server for the reward of dungeonId. On
 * success it raises DungeonGetAssistReward, closes the list and adds the reward to the player.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIDungeonRewardItem : MonoBehaviour {
	public string dungeonId;
	public string nick;
	public int damage;
	public string fbpic;
	public Text text;
	public Image propImg;
	public void Get()
	{
		StartCoroutine(GetReward());
	}
	/// <summary>
	/// The request is yielded and its flag is also polled. On a non-zero result it stops without a
	/// message after clearing the loading cover. DungeonGetAssistReward makes the main screen clear
	/// its assist reward flag and redraw.
	/// </summary>
	public IEnumerator GetReward()
	{
		Global.loadingActive = true;
		yield return DungeonSceneManager.data.Request(DungeonData.Classify.getreward, Utils.Hash("id", dungeonId));
		while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.getreward])
		{
			yield return null;
		}
		Global.loadingActive = false;
		if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.getreward] != 0)
		{
			yield break;
		}
		EventCenter.Invoke("DungeonGetAssistReward", null);
		UIDungeonRewardList.mInstance.Hide();
		UserProperty.Add(DungeonData.dataBase.claimReward.rewardJson);
	}
}
