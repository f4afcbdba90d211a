/*
 * Applies resource gains to Global.userData and plays the matching gain effects in sequence. Each
 * static factory builds a UserProperty holding per-resource amounts and starts the AddInteral
 * coroutine on it: the Update* variants turn a new total into a delta against the current local
 * value, and the Add* variants take the amount directly. That coroutine adds most positive counts
 * to Global.userData at once, then loads the shared effect background, waits for Global.busy and
 * the optional delay, and plays one effect per positive resource, waiting for each animation
 * before the next. Callers can chain Type and Settings on the returned object and yield
 * WaitForCompletion to wait for the whole sequence.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;

/// <summary>
/// Default or Pay; Pay makes AddInteral pass effect flag 2 instead of 1 in the AddEnergy event, and
/// it is also passed to PlayMoney.
/// </summary>
public enum UserPropertyType
{
	Default,
	Pay
}

/// <summary>
/// VIP类型
/// </summary>
public enum VIPStatus
{
    /// <summary>
    /// 不是VIP
    /// </summary>
    notVIP = 2, not = notVIP, NO = notVIP,
    /// <summary>
    /// VIP但已过期
    /// </summary>
    overdue = 1,
    /// <summary>
    /// VIP
    /// </summary>
    vip = 0
}


/// <summary>
/// 收获资源通用类 money vipAdd energyAdd bodyAdd 除此之外暂不支持直接给的道具 ，需要支持其它类型的话需要在AddInternal中添加对应的显示
/// </summary>
public class UserProperty
{

	public long money;

	public int energy;

	public int wanted;

    public int heart;

    public int fish;

	/// <summary>
	/// VIP time gained, in seconds; factories that take days multiply by 86400, and Update and Add
	/// drop amounts of 10 seconds or less to 0.
	/// </summary>
	public long vip;

    public int speaker;

    public int summon;

    public int shell;

    public int diamond;

    UserPropertyType type;

    /// <summary>
    /// Set true when AddInteral reaches its end or exits early with nothing to show;
    /// WaitForCompletion polls it.
    /// </summary>
    bool completed;

	/// <summary>
	/// Seconds to wait after the busy wait and before any effect; 0 means no wait.
	/// </summary>
	float delay;

	/// <summary>
	/// When true, AddInteral holds its effects while Global.busy is set.
	/// </summary>
	bool waitBusy = true;

	//是否播放通用的获得特效
	bool playEffect = true;


	/// <summary>
	/// Updates the property needed to show when data is changed , 需要最终获得的道具数量
	/// </summary>
	/// <returns>The update.</returns>
	/// <param name="json">money vip energy body</param>
	public static UserProperty Update (JsonData json){
		// Each amount is the server total minus the current local value, so the result is what was
		// gained; a negative difference is later ignored by AddInteral.
		UserProperty no = new UserProperty ();
		no.money = JsonUtils.GetLong(json,"money",0) - Global.userData.money;
		no.energy = JsonUtils.GetInt(json,"tili",0) - Global.wheelData.energy;
		no.wanted = JsonUtils.GetInt(json,"tongjiling",0) - Global.userData.wantedCount;
        no.heart = JsonUtils.GetInt(json, "heart", 0) - Global.userData.heart;
        no.fish = JsonUtils.GetInt(json, "fish", 0) - Global.userData.fishCount;
		// Example: a server vip of 90000 with a local vipSec of 86400 gives 3600 seconds gained; a
		// difference of 10 or less, such as 5, counts as no gain and becomes 0.
		no.vip =  JsonUtils.GetLong(json,"vip",0) - Global.userData.vipSec;
		if (no.vip <= 10L) {
			no.vip = 0L;
		}
        no.speaker = JsonUtils.GetInt(json, "speaker", 0) - Global.userData.speaker;
        no.summon = JsonUtils.GetInt(json, "summon", 0) - Global.userData.summon;
        no.shell = JsonUtils.GetInt(json, "dungeongun", 0) - Global.userData.shell;
		 
        no.diamond = JsonUtils.GetInt(json, "diamond", 0) - Global.userData.diamond;

        CoroutineProxy.Start (no.AddInteral ());
        return no;
	}

	/// <summary>
	/// Adds the with total data ,return value
	/// </summary>
	/// <returns>The with total data.</returns>
	/// <param name="json">money vip energy body</param>
	public static UserProperty Add (JsonData json){
		UserProperty no = new UserProperty ();
		no.money =  JsonUtils.GetLong(json,"money",0);
		no.energy =  JsonUtils.GetInt(json,"tili",0);
		no.wanted =  JsonUtils.GetInt(json,"tongjiling",0);
		no.heart = JsonUtils.GetInt(json, "heart", 0);
        no.fish = JsonUtils.GetInt(json, "fish", 0);
		//vip加的天数变成秒
		no.vip = JsonUtils.GetInt(json,"vip",0) * 86400;
        //根据不同情况矫正VIP时间
        if (no.vip > 0 && Global.userData.vipStatus != VIPStatus.not)
        {
            //减去过来之前的时间
            no.vip -= NewDays.LocalTimeStamp - NewDays.GameStartLocalTimeStamp;
        }
        // When the status is anything but not (vip or overdue), the seconds elapsed since
        // NewDays.GameStartLocalTimeStamp were subtracted above; e.g. 1 day (86400) with 3600
        // elapsed leaves 82800. Anything of 10 seconds or less, including a negative result, is
        // dropped to 0.
        if (no.vip <= 10L) { no.vip = 0; }

		no.speaker = JsonUtils.GetInt(json, "speaker", 0);
		no.summon = JsonUtils.GetInt(json, "summon", 0);
		no.shell = JsonUtils.GetInt(json, "dungeongun", 0);

        CoroutineProxy.Start (no.AddInteral ());
        return no;
	}

	/// <summary>
	/// Updates the money.
	/// </summary>
	/// <returns>The money.</returns>
	/// <param name="money">Money.</param>
	public static UserProperty UpdateMoney(long money)
	{
		// Converts a new money total into a delta and reuses AddMoney; the other Update* helpers
		// below follow the same pattern.
		return AddMoney(money-Global.userData.money);
	}


	/// <summary>
	/// Return the specified energy.
	/// </summary>
	/// <returns>The energy.</returns>
	/// <param name="energy">Energy.</param>
	public static UserProperty UpdateEnergy(int energy)
	{
        return AddEnergy(energy-Global.wheelData.energy);
	}


	/// <summary>
	/// Updates the money and energy.
	/// </summary>
	/// <returns>The money and energy.</returns>
	/// <param name="money">Money.</param>
	/// <param name="energy">Energy.</param>
    public static UserProperty UpdateMoneyAndEnergy(long money,int energy)
	{
		UserProperty no = new UserProperty ();
		no.money =  money-Global.userData.money;
		no.energy =  energy-Global.wheelData.energy;
        CoroutineProxy.Start(no.AddInteral());
		return no;
	}


	public static UserProperty UpdateWantedCount(int wanted)
	{
		return AddWantedCount (wanted - Global.userData.wantedCount);
	}

    public static UserProperty UpdateHeartCount(int heart)
    {
        return AddHeartCount(heart - Global.userData.heart);
    }
    public static UserProperty UpdateFishCount(int fish)
    {
        return AddFishCount(fish - Global.userData.fishCount);
    }

	public static UserProperty UpdateVIP(int vip)
	{
		// The new value is given in seconds, floored to whole days, and compared with
		// Global.userData.vip as days; e.g. 172800 with a local value of 1 gives AddVipDays(1).
		return AddVipDays (Mathf.FloorToInt(vip / 86400f) - Global.userData.vip);
	}

    public static UserProperty UpdateSpeaker(int speaker)
    {
		return AddSpeaker (speaker - Global.userData.speaker);
    }

	public static UserProperty UpdateSummon(int summon)
	{
        return AddSummon(summon - Global.userData.summon);
	}

    public static UserProperty UpdateShell(int shell)
    {
        return AddShell(shell - Global.userData.shell);
    }

    /// <summary>
    /// 增加钻石显示
    /// </summary>
    /// <param name="diamond"></param>
    /// <returns></returns>
    public static UserProperty AddDiamond(int diamond)
    {
        UserProperty no = new UserProperty();
        no.diamond = diamond;
		CoroutineProxy.Start (no.AddInteral ());
        return no;
    }

	/// <summary>
	/// Add the specified money.
	/// </summary>
	/// <param name="money">Money.</param>
    public static UserProperty AddMoney(long money)
	{
		UserProperty no = new UserProperty ();
		no.money = money;
        CoroutineProxy.Start(no.AddInteral());
		return no;
	}

	public static UserProperty AddEnergy(int energy)
	{
		UserProperty no = new UserProperty ();
		no.energy = energy;
        CoroutineProxy.Start (no.AddInteral ());
		return no;
	}

	public static UserProperty AddMoneyAndEnergy(long money,int energy)
	{
		UserProperty no = new UserProperty ();
		no.money = money;
		no.energy = energy;
        CoroutineProxy.Start (no.AddInteral ());

		return no;
	}

	public static UserProperty AddWantedCount(int wanted)
	{
		UserProperty no = new UserProperty ();
		no.wanted = wanted;
		CoroutineProxy.Start (no.AddInteral ());
		return no;
	}

    public static UserProperty AddHeartCount(int heart)
    {
        UserProperty no = new UserProperty();
        no.heart = heart;
		CoroutineProxy.Start (no.AddInteral ());
        return no;
    }

    public static UserProperty AddFishCount(int fish)
    {
        UserProperty no = new UserProperty();
        no.fish = fish;
		CoroutineProxy.Start (no.AddInteral ());
        return no;
    }

    /// <summary>
    /// Add VIP+时间(天数）
    /// </summary>
    public static UserProperty AddVIP(int vip)
    {
		// Floors a count of seconds to whole days: 100000 becomes 1 and 86399 becomes 0, and
		// AddVipDays then turns the days back into seconds.
		return AddVipDays(Mathf.FloorToInt(vip / 86400f));
    }
	/// <summary>
	/// Add VIP原始数量
	/// </summary>
	public static UserProperty AddVipDays(int vipDays)
	{
        UserProperty no = new UserProperty();
        // Multiplying by a long literal does the arithmetic in long, so large day counts do not
        // overflow int.
        no.vip = vipDays * 86400L;
		CoroutineProxy.Start (no.AddInteral ());
        return no;
	}

    public static UserProperty AddSpeaker(int speaker)
    {
        UserProperty no = new UserProperty();
		no.speaker = speaker;
		CoroutineProxy.Start (no.AddInteral ());
        return no;   
    }

	public static UserProperty AddSummon(int summon)
    {
		UserProperty no = new UserProperty ();
		no.summon = summon;
		CoroutineProxy.Start (no.AddInteral ());
		return no;
    }

    public static UserProperty AddShell(int shell)
    {
        UserProperty no = new UserProperty();
		no.shell = shell;
		CoroutineProxy.Start (no.AddInteral ());
        return no;
    }

	/// <summary>
	/// Returns the same object so it can be chained after a factory; AddInteral reads type,
	/// waitBusy, playEffect and delay only after its first yield, so a chained call made right away
	/// still affects playback.
	/// </summary>
	public UserProperty Type(UserPropertyType type)
	{
		this.type = type;
		return this;
	}

	public UserProperty Settings(bool waitBusy = true,bool playEffect = true)
	{
		this.waitBusy = waitBusy;
		this.playEffect = playEffect;
		return this;
	}

	/// <summary>
	/// Same as the overload above, but also sets the pre-effect delay in seconds.
	/// </summary>
	public UserProperty Settings(bool waitBusy,bool playEffect,float delay)
	{
		this.waitBusy = waitBusy;
		this.playEffect = playEffect;
		this.delay = delay;
		return this;
	}

    /// <summary>
    /// Runs in two stages: the code before the first yield writes most positive amounts into
    /// Global.userData, and everything after it is display. Energy and VIP are handled in the
    /// display stage instead, so they are still passed on when playEffect is false.
    /// </summary>
    IEnumerator AddInteral()
    {
		// Only positive amounts are applied; zero or negative values, such as a lower server total
		// in Update, leave the local data unchanged.
		if (wanted > 0) {
			Global.userData.SetWantedCount (Global.userData.wantedCount + wanted, false);
		}
		if (money > 0) {
			Global.userData.money += money;
		}
        if (heart>0)
        {
            Global.userData.heart += heart;
        }
        if (fish > 0)
        {
            Global.userData.fishCount += fish;
        }
        if (speaker > 0)
        {
			Global.userData.speaker += speaker;
        }
        if (summon > 0)
        {
           Global.userData.summon += summon;
        }
        if (shell > 0)
        {
			Global.userData.shell += shell;
        }
        if (diamond > 0)
        {
			Global.userData.diamond += diamond;
        }

		//创建特效背景
		yield return null;
		// Makes sure the shared background effect exists: the GainEffect prefab is loaded
		// asynchronously, instantiated inactive under the UI effect camera and registered with
		// GainEffectModel, so later calls find it and skip the load.
		if (GainEffectModel.Instance.Get(GainEffect.background, true) == null) {
			ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Common/GainEffect");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = GameObject.Instantiate (prefab) as GameObject;
			go.transform.SetParent (Global.uiEffectCamera.transform, false);
			go.SetActive (false);
			GainEffectModel.Instance.SetEffect (GainEffect.background, go);
		}

		//非通用属性增加则退出播放
		if(money<=0 && energy<=0 && wanted<=0 && heart<=0 && fish<=0 && vip<=0 && speaker<=0 && summon<=0 && shell<=0 && diamond<=0){
			// Nothing positive to show, so the object is marked complete without touching the mask
			// or waiting.
			completed = true;
			yield break;
		}

		//等待系统繁忙完成
        while (Global.busy && waitBusy)
        {
            // Polls once per frame; with waitBusy false this loop is skipped.
            yield return 0;
        }
		//是否延期
		if(delay>0)
		{
			yield return new WaitForSeconds(delay);
		}

        // Global.maskActive stays true for the whole sequence and is cleared only at the end.
        Global.maskActive = true;

        if (money > 0)
        {
			if (playEffect) {
				// The money shown must fit in an int, because Convert.ToInt32 throws
				// OverflowException above int.MaxValue.
				yield return PlayMoney (Convert.ToInt32 (money), type == UserPropertyType.Pay);
				yield return WaitForOtherAnimation ();
			}
        }

        //矫正VIP
        if (vip > 0)
        {
            // Status is sampled before AddVIP, so the code can tell whether this gain starts VIP.
            bool isVIP = Global.userData.vipStatus == VIPStatus.vip;
            Global.userData.AddVIP(vip);
            if (playEffect)
            {
                if (!isVIP)
                {
                    // A user who was not VIP before this gain gets the VIP effect with 10 and, if
                    // this gain had no energy, 10 energy handed to the energy step below; existing
                    // VIP users get the effect with 0.
                    yield return PlayVIP(10, type);
					if (energy <= 0) {
						energy = 10;
					}
                }
                else
                {
                    yield return PlayVIP(0, type);
                }
                yield return WaitForOtherAnimation();
            }
            else
            {
                // With effects off, the same 10-energy rule still applies.
                if (!isVIP)
                {
					if (energy <= 0) {
						energy = 10;
					}
                }
            }
        }



        if (energy > 0)
        {
			if (playEffect) {
				// When the camera is in Play status and nothing is busy, the AddEnergy event
				// carries an effect flag (2 for Pay, 1 otherwise) and the sequence waits a fixed 4
				// seconds; otherwise the event carries only the new total and the generic energy
				// effect plays.
				if(Global.camera.status == CameraStatus.Play && !Global.busy){
					EventCenter.Invoke ("AddEnergy", Utils.Hash ("energy", Global.wheelData.energy + energy, "effect", (type == UserPropertyType.Pay ? 2 : 1)));
					yield return new WaitForSeconds (4);
				}else{
					EventCenter.Invoke ("AddEnergy", Utils.Hash ("energy", Global.wheelData.energy + energy));
                    yield return PlayEnergy (energy);
				}
				yield return WaitForOtherAnimation ();
			} else {
				// With effects off, only the new total is sent; e.g. current energy 20 plus 10
				// gained sends 30.
				EventCenter.Invoke ("AddEnergy", Utils.Hash ("energy", Global.wheelData.energy + energy));
			}
        }

        if (heart > 0 && playEffect)
        {
            yield return PlayHeart(heart);
            yield return WaitForOtherAnimation();

        }

        if (fish > 0 && playEffect)
        {
            yield return PlayFish(fish);
            yield return WaitForOtherAnimation();
        }

        if (speaker > 0 && playEffect)
        {
            yield return PlaySpeaker(speaker);
            yield return WaitForOtherAnimation();
        }

        if (wanted > 0 && playEffect)
        {
            // PlayWantedEffect starts its own coroutine and is not awaited here;
            // WaitForOtherAnimation then waits for GainEffectModel to stop playing.
            PlayWantedEffect (wanted);
			yield return WaitForOtherAnimation();
        }

		if (summon > 0 && playEffect)
        {
			yield return PlaySummon(summon);
            yield return WaitForOtherAnimation();
        }

		if (shell > 0 && playEffect)
        {
			yield return PlayShell(shell);
            yield return WaitForOtherAnimation();
        }

        if (diamond > 0 && playEffect)
        {

            yield return PlayDiamond(diamond);
            yield return WaitForOtherAnimation();
        }
        // Clearing the mask and setting completed releases any caller waiting in
        // WaitForCompletion.
        Global.maskActive = false;
        completed = true;
    }

    public IEnumerator WaitForCompletion()
    {
        // Polls once per frame until AddInteral sets completed.
        while(!completed)
        {
            yield return 0;
        }
    }
    public static IEnumerator WaitForOtherAnimation()
    {
        // Waits at the end of each frame while an effect is playing, then one more frame; a
        // missing GainEffectModel instance counts as not playing.
        while (GainEffectModel.Instance != null && GainEffectModel.Instance.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return 0;
    }

    /// <summary>
    /// Shows the money effect and plays the sound, waits 1 second before
    /// Global.userData.ResumeMoney, then 1 more, so money playback takes about 2 seconds.
    /// </summary>
    static IEnumerator PlayMoney(int money, bool isPay)
    {
		GainEffectModel.Instance.Play(GainEffect.money, money);
        AudioPlayer.Play("GainReward.mp3");
        yield return new WaitForSeconds(1f);
        Global.userData.ResumeMoney();
        yield return new WaitForSeconds(1);
    }

	static IEnumerator PlayEnergy(int num)
	{
		GainEffectModel.Instance.Play (GainEffect.energy,num);
        yield return 0;
	}

	static IEnumerator PlayWanted(int num)
	{
		// Repeats the background check from AddInteral because PlayWantedEffect can be called from
		// outside that sequence.
		if (GainEffectModel.Instance.Get(GainEffect.background, true) == null) {
			ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Common/GainEffect");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = GameObject.Instantiate (prefab) as GameObject;
			go.transform.SetParent (Global.uiEffectCamera.transform, false);
			go.SetActive (false);
			GainEffectModel.Instance.SetEffect (GainEffect.background, go);
		}
        GainEffectModel.Instance.Play (GainEffect.wanted, num);
		yield return 0;
	}

    public static void PlayWantedEffect(int num)
    {
        CoroutineProxy.Start(PlayWanted(num));
    }

    static IEnumerator PlayHeart(int num)
    {
        GainEffectModel.Instance.Play(GainEffect.heart, num);
        yield return 0;
    }

	static IEnumerator PlayFish(int num)
    {
        GainEffectModel.Instance.Play(GainEffect.fish, num);
        yield return 0;
    }

    static IEnumerator PlaySpeaker(int num)
    {
        GainEffectModel.Instance.Play(GainEffect.speaker, num);
        yield return 0;
    }

	static IEnumerator PlaySummon(int num)
    {
        
        GainEffectModel.Instance.Play(GainEffect.summon, num);
        yield return 0;
    }

	static IEnumerator PlayShell(int num)
    {
        GainEffectModel.Instance.Play(GainEffect.shell, num);
        yield return 0;
    }

    static IEnumerator PlayDiamond(int num)
    {
        GainEffectModel.Instance.Play(GainEffect.diamond, num);
        yield return 0;
    }

    /// <summary>
    /// Standalone VIP effect for callers outside the gain flow; it sets and clears the mask itself
    /// and shows the VIP effect with 10.
    /// </summary>
    public static IEnumerator PlayVIPEffect()
    {
        Global.maskActive = true;

        if (GainEffectModel.Instance.Get(GainEffect.background, true) == null)
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Common/GainEffect");
            yield return request;
            GameObject prefab = request.asset as GameObject;
            GameObject go = GameObject.Instantiate(prefab) as GameObject;
            go.transform.SetParent(Global.uiEffectCamera.transform, false);
            go.SetActive(false);
            GainEffectModel.Instance.SetEffect(GainEffect.background, go);
        }

        yield return PlayVIP(10, UserPropertyType.Default);
        Global.maskActive = false;
    }

	static IEnumerator PlayVIP(int energy, UserPropertyType type)
    {
        GainEffectModel.Instance.Play(GainEffect.vip, energy);
        // Keeps the caller waiting for as long as the effect's BtnHide object stays active in the
        // hierarchy.
        while (GainEffectModel.Instance.BtnHide.gameObject.activeInHierarchy)
        {
            yield return null;
        }
    }
}
