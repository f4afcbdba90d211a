/*
 * Leaderboard row button that closes the tab panel, sends the row's uid to ToFriendIsland, and
 * shows that row's nick, value, head and VIP state in LeaderboardTitle.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCheckBtn : MonoBehaviour {
    public LeaderboardListItem instance;
    private void OnEnable()
    {
        GetComponent<Button>().onClick.AddListener(OnBtnClick);
    }

    private void OnDisable()
    {
        // Removes every listener on the Button, not only OnBtnClick.
        GetComponent<Button>().onClick.RemoveAllListeners();
    }

    void OnBtnClick()
    {
        LeaderboardPanel.HidePanel();
        int uid = instance.data.uid;
        EventCenter.Invoke("ToFriendIsland",uid);
        string nick = transform.parent.FindChild("Nick").GetComponent<Text>().text;
        LeaderboardListItem item = instance;
        // A positive local head id is encoded as "local+<id>", for example head 7 becomes
        // "local+7"; otherwise the head URL is passed. LeaderboardTitle.ShowHead decodes this
        // prefix.
        string head = item.data.head > 0 ? "local+" + item.data.head.ToString() : item.data.headUrl;
        LeaderboardTitle.ShowHead(nick, item.vlaue.text, head, item.isVIP);
    }
}
