/*
 * Keeps a three-tab friends panel in step with the UIMyFriends view and drives the chat notice
 * badge. Tab indexes 0, 1 and 2 map to freeSpins, chatList and globalChat both ways:
 * OnTabGroupChanged copies a tab choice into uiMyFriends.type, and Show turns a showType back into
 * an index. Awake hides the canvas and subscribes to three EventCenter events, which OnDestroy
 * removes again. Every event handler ends in UpdateNotice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIMyFriendsTab : MonoBehaviour
{
	[SerializeField]
	private UIMyFriends uiMyFriends;

	[SerializeField]
	private GameObject spinNotice;

	[SerializeField]
	private GameObject chatNotice;

	private Canvas canvas;
	private TabGroup tabGroup;

	void Awake()
	{
        spinNotice.SetActive(false);
        canvas = GetComponent<Canvas>();
		canvas.enabled = false;

		tabGroup = GetComponent<TabGroup>();
		tabGroup.onChanged = OnTabGroupChanged;

        EventCenter.AddListener("MyFriendNewMsg", OnNewMsg);
        EventCenter.AddListener("MyFriendNumUpdate", OnNumUpdate);

        EventCenter.AddListener("MyFriendDataChange", OnDataChange);
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("MyFriendNewMsg", OnNewMsg);
        EventCenter.RemoveListener("MyFriendNumUpdate", OnNumUpdate);
        EventCenter.RemoveListener("MyFriendDataChange", OnDataChange);
    }

    void OnNewMsg(object obj)
    {
        Hashtable param = obj as Hashtable;
        if (param.ContainsKey("uid"))
        {
            UpdateNotice();
        }
    }

    void OnNumUpdate(object obj)
    {
        UpdateNotice();
    }

    void OnDataChange(object obj)
    {
        Hashtable param = obj as Hashtable;
        if (param.ContainsKey("claim"))
        {
            // The value is unboxed as bool, so the sender must store a bool; a claim of false
            // leaves the badge as it is.
            bool claim = (bool)param["claim"];
            if(claim)
            {
                UpdateNotice();
            }
        }
    }

    void OnTabGroupChanged(int index)
    {
        switch (index)
        {
            case 0:
                uiMyFriends.type = UIMyFriends.showType.freeSpins;
                break;
            case 1:
                uiMyFriends.type = UIMyFriends.showType.chatList;
                break;
            case 2:
                uiMyFriends.type = UIMyFriends.showType.globalChat;
                break;
            // Indexes outside 0..2 leave the current view type unchanged.
            default:
                break;
        }
    }

    public void Show(UIMyFriends.showType showTab)
    {
        // The canvas is enabled before anything else so that the UpdateNotice call at the end
        // passes its hidden-canvas check.
        canvas.enabled = true;

        switch (showTab)
        {
            case UIMyFriends.showType.freeSpins:
                tabGroup.selectedIndex = 0;
                break;
            case UIMyFriends.showType.chatList:
                tabGroup.selectedIndex = 1;
                break;
            case UIMyFriends.showType.globalChat:
                tabGroup.selectedIndex = 2;
                break;
            default:
                // Show types with no tab clear the selection with -1, the same value Hide uses.
                tabGroup.selectedIndex = -1;
                break;
        }

        UpdateNotice();
    }

    public void Hide()
    {
        canvas.enabled = false;
        tabGroup.selectedIndex = -1;
    }

    public void UpdateNotice()
	{
        // While the panel is hidden, the badge keeps its last state; Show refreshes it once the
        // canvas is on.
        if (!canvas.enabled)
            return;
        
		chatNotice.SetActive(MyChatMgr.instance.hasNewChat);
	}
}
