/*
 * Leaderboard header that shows a default icon and can switch to a player block with nick, VIP
 * state, level text and head. ShowHead is static and goes through the most recently awakened
 * instance. Each time the header is enabled, it resets to the icon.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class LeaderboardTitle : MonoBehaviour {

	private static LeaderboardTitle leaderboardTitle;

	private GameObject icon;
	private GameObject headContainer;
	[SerializeField] private HeadImage headImg;

	private void Awake() {
		leaderboardTitle = this;
		icon = transform.FindChild("Icon").gameObject;
		headContainer = transform.FindChild("HeadContainer").gameObject;
	}

	private void OnEnable() {
		icon.SetActive(true);
		headContainer.SetActive(false);
	}

	public static void ShowHead(string name, string level, string head, bool isVIP) {
		if(leaderboardTitle == null) {
			Debug.Log("LeaderboardTitle is not active.");
			return;
		}
		leaderboardTitle.icon.SetActive(false);
		leaderboardTitle.headContainer.SetActive(true);
		Transform title = leaderboardTitle.headContainer.transform.FindChild("Nick");
		title.GetComponent<Text>().text = name;
		title.GetComponent<VIPName>().SetVIPStatus(isVIP);
		leaderboardTitle.headContainer.transform.FindChild("LevelText").GetComponent<Text>().text = level;
		// The "local+" prefix marks a local head id: the 6 prefix characters are removed and the
		// rest is parsed as an Int16, so "local+7" gives 7. Convert.ToInt16 throws on a
		// non-numeric remainder. Any other string is used as a head URL with id 0.
		if (head.Contains ("local+")) {
			head = head.Remove (0,6);
			leaderboardTitle.headImg.SetHead (Convert.ToInt16(head), string.Empty);
		} else {
			leaderboardTitle.headImg.SetHead (0, head);
		}
	}
}
