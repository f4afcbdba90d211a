/*
 * Holds one friend's data for the invite list and shows it as a named, checkable row; a row is
 * selectable only when island + version equals 2, for example both 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonInviteItem : MonoBehaviour {
	public int index;
	public Color[] col;
	public Toggle toggle;
	public Text userName;

	public string uid;
	public int vip;
	public int online;
	public int version;
	public int island;
	public string siteuid;

	public string nick
	{
		set
		{
			userName.text = value;
		}
	}
	
	/// <summary>
	/// Rejects a check when version or island is 0 by showing the matching tip and unchecking.
	/// Otherwise it tells the panel to recompute select-all, unless the panel is setting toggles
	/// itself.
	/// </summary>
	public void Click()
	{
		if(version == 0)
		{
			TopTip.Show(Language.GetText("UI.Dungeon.InviteFriend.Version"));
			toggle.isOn = false;
			return;
		}
		if(island == 0)
		{
			TopTip.Show(Language.GetText("UI.Dungeon.InviteFriend.Island"));
			toggle.isOn = false;
			return;
		}

		if(UIDungeonInvite.mInstance.change == false)
		{
			UIDungeonInvite.mInstance.ChangeToggle();
		}
	}
	
	/// <summary>
	/// Eligible rows start checked and use the default colour col[0] unless VIP; others use col[1]
	/// and start unchecked. Returns the resulting check state.
	/// </summary>
	public bool ViewUpdate()
	{
		userName.GetComponent<VIPName>().SetVIPStatus(vip == 1);
		if (island + version == 2)
		{
			if(vip != 1)
				userName.color = col[0];
			toggle.isOn = true;
		}
		else
		{
			userName.color = col[1];
			toggle.isOn = false;
		}
		return toggle.isOn;
	}

	public bool canToggle
	{
		get
		{
			return island + version == 2;
		}
	}
}
