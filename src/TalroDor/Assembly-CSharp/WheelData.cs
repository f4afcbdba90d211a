/*
 * Holds the wheel state read from server JSON: energy with a change event, maximum, recovery, next
 * energy time, a steal target and the prize items. A separate counter, kept in UserPrefs under
 * "WheelRewarded", tracks a reward and pet guide flow: spins at guide step 0 raise it to 3 (reward
 * request), owning the reward pet sets 4 (pet guide due), and carrying a pet sets 5 (done).
 */
using LitJson;
using UnityEngine;

public class WheelData
{
	/// <summary>
	/// These match the literal thresholds 3 and 4 used by the guide properties below.
	/// </summary>
	private const int rewardEnergy = 3;

	private const int petGuideEnergy = 4;

	private int mEnergy;

	public BasicInfo cashKing;

	public BasicInfo mGuideCashking;

	public int energyUpdateTime;

	public int nextEnergyTime;

	public int maxEnergy;

	public int recover;

	public int changedItemIndex;

	public WheelItem changedItem;

	public WheelItem[] items;

	private int rewardPetId;

	private int mUsedEnergy = -1;

	public int energy
	{
		get
		{
			return mEnergy;
		}
		set
		{
			// The event fires only on a real change and before the field is stored, so listeners
			// reading `energy` still see the old value.
			if (value != energy)
			{
				EventCenter.Invoke("EnergyChanged", value);
			}
			mEnergy = value;
		}
	}

	public bool energyFull
	{
		get
		{
			return energy >= maxEnergy;
		}
	}

	public void Parse(JsonData json, bool isNewIsland = false)
	{
		if (json == null)
		{
			Debug.Log("[WheelData] Json is null");
			return;
		}
		maxEnergy = JsonUtils.GetInt(json, "maxTili", 0);
		// A new island keeps the current energy; reassigning the same value raises no event.
		energy = ((!isNewIsland) ? JsonUtils.GetInt(json, "tili", 0) : energy);
		recover = JsonUtils.GetInt(json, "recover", 0);
		rewardPetId = JsonUtils.GetInt(json, "wheelPetId", 0);
		nextEnergyTime = JsonUtils.GetInt(json, "time", 0);
		JsonData stealTarget = JsonUtils.GetJson(json, "stealTarget");
		// During guide steps 1 to 9 the target fills the guide copy. Otherwise cashKing is updated
		// only when a target is present, so an absent one keeps the previous data.
		if (Global.userData.guide != 0 && Global.userData.guide <= 9)
		{
			mGuideCashking.name = Utils.ConvertText(JsonUtils.GetString(stealTarget, "name", string.Empty));
			mGuideCashking.money = JsonUtils.GetLong(stealTarget, "money", 0L);
			mGuideCashking.cur_pic = JsonUtils.GetInt(stealTarget, "cur_pic", 1);
			mGuideCashking.fbpic = JsonUtils.GetString(stealTarget, "fbpic", string.Empty);
		}
		else if (stealTarget != null)
		{
			cashKing.name = Utils.ConvertText(JsonUtils.GetString(stealTarget, "name", string.Empty));
			cashKing.money = JsonUtils.GetLong(stealTarget, "money", 0L);
			cashKing.cur_pic = JsonUtils.GetInt(stealTarget, "cur_pic", 1);
			cashKing.fbpic = JsonUtils.GetString(stealTarget, "fbpic", string.Empty);
		}
		JsonData info = JsonUtils.GetJson(json, "info");
		int count = info.Count;
		WheelItem[] newItems = new WheelItem[count];
		int id = 0;
		long value = 0L;
		for (int i = 0; i < count; i++)
		{
			id = JsonUtils.GetInt(info[i], "id", 0);
			value = JsonUtils.GetLong(info[i], "value", 0L);
			newItems[i] = new WheelItem(id, JsonUtils.GetString(info[i], "type", string.Empty), value);
			// Compares old and new values at the same index. If several differ, the last one wins,
			// and the old item is the one stored.
			if (isNewIsland && items != null && items[i].value != newItems[i].value)
			{
				changedItemIndex = i;
				changedItem = items[i];
			}
		}
		items = newItems;
	}

	public void GuideCashking(JsonData stealInfo)
	{
		// Unlike Parse, the name skips Utils.ConvertText, cur_pic defaults to 0, and the result
		// goes to Global.wheelData rather than to this instance.
		BasicInfo cashKing = new BasicInfo
		{
			name = JsonUtils.GetString(stealInfo, "name", string.Empty),
			cur_pic = JsonUtils.GetInt(stealInfo, "cur_pic", 0),
			fbpic = JsonUtils.GetString(stealInfo, "fbpic", string.Empty),
			money = JsonUtils.GetLong(stealInfo, "money", 0L)
		};
		Global.wheelData.cashKing = cashKing;
	}

	public void ResetChangedItem()
	{
		// -1 marks that there is no changed item.
		changedItemIndex = -1;
		changedItem = null;
	}

	private int usedEnergy
	{
		get
		{
			// -1 means not yet loaded; the saved value is read once and is written back only when
			// it changes.
			if (mUsedEnergy == -1)
			{
				mUsedEnergy = UserPrefs.GetInt("WheelRewarded", 0);
			}
			return mUsedEnergy;
		}
		set
		{
			if (mUsedEnergy != value)
			{
				mUsedEnergy = value;
				UserPrefs.SetInt("WheelRewarded", mUsedEnergy);
			}
		}
	}

	public bool needReqeuestReward
	{
		get
		{
			return Global.userData.guide == GuideStep.GainPet || usedEnergy == 3;
		}
	}

	public bool needPetGuide
	{
		get
		{
			return usedEnergy == 4;
		}
	}

	public bool isPetGuided
	{
		get
		{
			return usedEnergy > 4;
		}
	}

	public void NotifyUseEnergy()
	{
		// The counter counts only at guide step 0 and stops at 5. For example, starting at 0,
		// three spins reach 3, and a fifth spin would reach 5.
		if (Global.userData.guide == 0 && usedEnergy <= 4)
		{
			usedEnergy++;
		}
	}

	public void NotifyCarryPet(int petId)
	{
		// Any carried pet ends the flow, jumping to 5 from any earlier stage.
		if (usedEnergy <= 4)
		{
			usedEnergy = 5;
		}
	}

	public void NotifyOwnPet(int petId)
	{
		// Only the reward pet advances the flow, and only from stage 3 or below, so the pet guide
		// stage 4 is never skipped backwards.
		if (petId == rewardPetId && usedEnergy <= 3)
		{
			usedEnergy = 4;
		}
	}
}
