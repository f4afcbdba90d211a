/*
 * Plays the visual and audio effects of a prize wheel. Rotation particles follow the static
 * status, which Update polls each frame. Prize wins arrive through PlayEffect or the
 * "AddEnergyEffect" event and run the Prize coroutine. Prize sets Wheel.playing, runs a start
 * phase for the prize type, waits, then runs a cleanup phase through HidePrize and reports
 * "PrizeAniFinished" to parent objects. Shield wins leave Wheel.playing set until
 * ShieldRotateFinished starts ShieldFly, and other steal, shield and energy effects run from
 * EventCenter listeners that OnEnable adds and OnDisable removes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Holoville.HOTween;
using LitJson;
using UnityEngine.Events;

public class WheelEffect: MonoBehaviour {

    public GameObject RotateEffect;
    /// <summary>
    /// Written from outside; Update compares it with mStatus and runs WheelEffectAni once for each
    /// change.
    /// </summary>
    public static int status;
    public static float percent;
    public GameObject WheelChangeAni;
    public GameObject StarMoneyAni;
    public Text levelText;
    public Image xImg;
    public Text starMoneyText;
    public CanvasGroup xImgCanvasGroup;
    public GameObject bigStar;
    public CanvasGroup starMoneyTextCanvasGroup;
    public Text addEnergy;
    public FadeImage border;
    public GameObject head;
    public Transform tiliEffectTrans;
    /// <summary>
    /// Prize and StarMoneyEffect use indices 0 to 2, so at least three entries are needed.
    /// </summary>
    public GameObject[] Coins;
    public GameObject LightEffect;
    public GameObject Shield;
    public GameObject CashkingHeadEffect;
    public GameObject blackMaskForNewbieGuideShield;
    /// <summary>
    /// Kept in a field so OnWheelChange can unload the asset that LoadWheelChangeEffect loaded,
    /// after destroying its instances.
    /// </summary>
    public GameAssetRequest WheelChangeEffectRequest;
    public GameObject energyEffectPrefab;
    private GameObject _mEnergyEffect;
    /// <summary>
    /// Creates the instance on first access and reuses it afterwards. Unity's null check also
    /// treats a destroyed object as null, so a destroyed instance is created again.
    /// </summary>
    private GameObject energyEffect
    {
        get
        {
            if (null == _mEnergyEffect)
            {
                _mEnergyEffect = GameObject.Instantiate(energyEffectPrefab) as GameObject;
            }
            return _mEnergyEffect;
        }
    }
    public WheelTexts moneyTexts;
    public WheelTexts starTexts;
    public WheelTexts multipleTexts;
    public Image changingItem;
    public Image[] texts;
    /// <summary>
    /// EffectObj on RotateEffect, cached in Awake; WheelEffectAni and ParticleAni reach its Ani0,
    /// Ani4 and Ani10 children through it.
    /// </summary>
    private EffectObj rotateEffect;
    /// <summary>
    /// Set when the shield win sound starts in Prize, so ShieldFly can pause and resume that same
    /// sound.
    /// </summary>
    private int shieldAudioId;
    /// <summary>
    /// Captured before anything moves changingItem, so each wheel change tween starts from the same
    /// spot.
    /// </summary>
    private Vector3 initChangingItemPosition;

    void Awake()
    {
        border.visible = true;
        // Must run before changingItem is first tweened; OnWheelChange resets to this value before
        // every tween.
        initChangingItemPosition = changingItem.transform.localPosition;
        // Both stay hidden until an animation turns them on.
        changingItem.gameObject.SetActive(false);
        RotateEffect.gameObject.SetActive(false);
        rotateEffect = RotateEffect.transform.GetComponent<EffectObj>();
    }

    void OnEnable()
    {
        // Each listener is removed in OnDisable with the same handler, so a disabled object stops
        // reacting to these events.
        EventCenter.AddListener("StealSeparateHead", OnSeparateHead);
        EventCenter.AddListener ("StealStatus", OnStealStatus);
        EventCenter.AddListener("WheelShieldToSpin",ShieldToSpin);
        EventCenter.AddListener("ShieldMountEffect",ShieldMount);       
        EventCenter.AddListener("AddEnergyEffect",AddEnergyEffect);
        EventCenter.AddListener("TiliEffect", TiliEffect);
    }

    void OnDisable()
    {
        EventCenter.RemoveListener("StealSeparateHead", OnSeparateHead);
        EventCenter.RemoveListener("StealStatus", OnStealStatus);
        EventCenter.RemoveListener("WheelShieldToSpin",ShieldToSpin);
        EventCenter.RemoveListener("ShieldMountEffect",ShieldMount);
        EventCenter.RemoveListener("AddEnergyEffect",AddEnergyEffect);
        EventCenter.RemoveListener("TiliEffect", TiliEffect);
    }

    void Update()
    {
        // mStatus starts at 0, so nothing runs until status first changes. Example: 0 to 1 runs
        // case 1 once, and staying at 1 runs nothing more.
        if (WheelEffect.status != mStatus)
        {
            WheelEffectAni(WheelEffect.status, WheelEffect.percent);
            mStatus = WheelEffect.status;
        }
    }

    /// <summary>
    /// Fills each wheel slot image from its item: money items use moneyTexts, "starMutiple" items
    /// use starTexts, and other types keep their sprite. texts must have at least as many entries
    /// as items, or indexing throws.
    /// </summary>
    public void SetValueText()
    {
        if (Global.wheelData.items == null)
        {
            return;
        }
        for(int i = 0; i < Global.wheelData.items.Length; i++)
        {
            WheelItem item = Global.wheelData.items[i];
            if (item.type == "money")
            {
                texts[i].sprite = moneyTexts.GetSprite(item.value);
                texts[i].SetNativeSize();
            }
            else if (item.type == "starMutiple")
            {
                texts[i].sprite = starTexts.GetSprite(item.value);
                texts[i].SetNativeSize();
            }
        }
    }
    private void AddEnergyEffect(object obj)
    {
        // The payload must be a Hashtable with the keys Prize reads; any other object makes this
        // cast throw.
        Hashtable ht = (Hashtable)obj;
        StartCoroutine(Prize(ht));
    }
    void TiliEffect (object o)
    {
        StartCoroutine(PopAni(o));
    }

    /// <summary>
    /// Moves tiliEffectTrans along a V-shaped path over 60 frames as a displayed energy value runs
    /// from "start" (default 0) to "energy" (default the current wheel energy). Up to half of
    /// maxEnergy it goes from (startX, topY) toward (0, bottomY), and above half it climbs toward
    /// (endX, topY).
    /// </summary>
    IEnumerator PopAni(object o)
    {
        Hashtable param = (Hashtable)o;
        int energy = Global.wheelData.energy;
        float energyChange = 0;
        if (param.ContainsKey("start"))
        {
            energyChange = (int)param["start"];
        }
        if (param.ContainsKey("energy"))
        {
            energy = (int)param["energy"];
        }
        
        float startX = -0.166f;
        float endX = 0.186f;
        float topY = -0.365f;
        float bottomY = -0.4f;
        
        float halfMaxEnergy = Global.wheelData.maxEnergy / 2;
        float energyPerFrame = 0;
        
        Vector3 position = new Vector3(0f, 0f, -0.2f);
        
        // Dividing the gap by 60 makes the loop's 60 steps end at the target. Example: start 10,
        // energy 40 gives 0.5 per frame.
        energyPerFrame = (energy - energyChange) / 60f;
        
        tiliEffectTrans.gameObject.SetActive(true);
        for (int i = 0; i < 60; i++)
        {
            energyChange += energyPerFrame;
            // Example with maxEnergy 50 (half 25): after the first step energyChange is 10.5, so
            // the first branch uses fraction 10.5 / 25 = 0.42.
            if (energyChange <= Global.wheelData.maxEnergy / 2)
            {
                position.x = EasingCurves.linear(startX, 0, energyChange / halfMaxEnergy);
                position.y = EasingCurves.linear(topY, bottomY, energyChange / halfMaxEnergy);
            } 
            else
            {
                position.x = EasingCurves.linear(0, endX, (energyChange - halfMaxEnergy) / halfMaxEnergy);
                position.y = EasingCurves.linear(bottomY, topY, (energyChange - halfMaxEnergy) / halfMaxEnergy);
            }
            // z is pinned to -0.2 on every frame.
            position.z = -0.2f;
            tiliEffectTrans.localPosition = position;
            
            yield return null;
        }
        position.x = EasingCurves.linear(0, endX, (Mathf.RoundToInt(energyChange) - halfMaxEnergy) / halfMaxEnergy);
        position.y = EasingCurves.linear(bottomY, topY, (Mathf.RoundToInt(energyChange) - halfMaxEnergy) / halfMaxEnergy);
        // Leaves the marker in place for half a second before hiding it.
        yield return new WaitForSeconds(0.5f);
        tiliEffectTrans.gameObject.SetActive(false);
    }
    void OnSeparateHead(object args)
    {
        // Hands the head object to "StealCopyHead" listeners while the border fades out.
        border.FadeOut();
        EventCenter.Invoke("StealCopyHead", head);
    }

    void OnStealStatus(object args)
    {
        // The argument is a boxed int holding a StealStatus value. Only Prepare and Ready are
        // handled; other values do nothing.
        StealStatus ss = (StealStatus)((int)args);
        if (ss == StealStatus.Prepare)
        {
            border.FadeIn();
            // Prepare also starts the delayed head highlight.
            StartCoroutine(HeadEffect());
        }
        if (ss == StealStatus.Ready)
        {
            border.visible = true;
        }
    }
    void ShieldToSpin(object o)
    {
        StartCoroutine(shieldAni(o));
    }

    /// <summary>
    /// Tells the parent chain "shieldtowater" first, then waits one second. Only when "source" is
    /// "Wheel" does it add the current energy and show a "+1" text.
    /// </summary>
    IEnumerator shieldAni(object o)
    {
        Hashtable ht = (Hashtable)o;
        SendMessageUpwards("PrizeAniFinished", "shieldtowater");
        yield return new WaitForSeconds(1);
        if (ht.ContainsKey("source") && (string)ht["source"] == "Wheel")
        {
            // Passes the current wheelData energy to "AddEnergy" listeners; the text below shows a
            // fixed 1.
            EventCenter.Invoke("AddEnergy",Utils.Hash("energy", Global.wheelData.energy));
            yield return new WaitForSeconds(0.2f);
            yield return EnergyTextAni(1);
        }
    }
    /// <summary>
    /// "position" must hold a boxed Vector3, and a child named "MountEffect" must exist, or this
    /// throws. Turning the child off before turning it on restarts its effects at the new position.
    /// </summary>
    void ShieldMount (object o)
    {
        Hashtable ht = (Hashtable) o;
        Transform trans = this.transform.FindChild("MountEffect");
        trans.gameObject.SetActive(false);
        trans.position = (Vector3)ht["position"];
        trans.gameObject.SetActive(true);
        // This is the "shield" completion report, since Prize does not send one for shields.
        SendMessageUpwards("PrizeAniFinished","shield");
    }

    /// <summary>
    /// Ends the shield sequence that Prize's shield branch starts.
    /// </summary>
    public void ShieldRotateFinished()
    {
        StartCoroutine(ShieldFly());
    }

    /// <summary>
    /// During the guide (guide &gt; 0) it pauses the shield sound and raises wheelAnimationPaused
    /// for 1.5 seconds before continuing. It then hides the shield and light, sends its world
    /// position to "ShieldFly" listeners and clears Wheel.playing, which Prize left set for
    /// shields.
    /// </summary>
    IEnumerator ShieldFly()
    {
        GameObject obj = this.Shield.gameObject;
        if (Global.userData.guide > 0)
        {
            AudioPlayer.Pause(shieldAudioId);
            NewbieGuide.wheelAnimationPaused = true;
            yield return new WaitForSeconds(1.5f);
            NewbieGuide.wheelAnimationPaused = false;
            AudioPlayer.UnPause(shieldAudioId);
            yield return 0;
        }
        obj.SetActive(false);
        LightEffect.gameObject.SetActive(false);

        Hashtable ht = new Hashtable();
        // The position is read after the shield is hidden; the transform still holds the last
        // position.
        ht["position"] = obj.transform.position;
        EventCenter.Invoke("ShieldFly",ht);
        Wheel.playing = false;
    }

    IEnumerator HeadEffect()
    {
        // Throws if there is no child named "CashkingHeadEffect". Shows it after 0.55 seconds for
        // 4 seconds.
        GameObject effect = this.transform.FindChild("CashkingHeadEffect").gameObject;
        yield return new WaitForSeconds(0.55f);
        effect.SetActive(true);
        yield return new WaitForSeconds(4f);
        effect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Public entry point; does the same as the "AddEnergyEffect" event.
    /// </summary>
    public void PlayEffect(Hashtable ht)
    {
        StartCoroutine(Prize(ht));
    }

    /// <summary>
    /// "stype" picks the branch. "typeId" only matters for money, and "value" is the star multiple
    /// for "starMutiple". Each type first starts its effect, then waits aniTime, then cleans up.
    /// All types but shield then send "PrizeAniFinished" with stype to the parent chain.
    /// </summary>
    IEnumerator Prize(Hashtable ht)
    {
        string stype = (string)ht["stype"];
        int typeId = ht.ContainsKey("typeId") ? (int)ht["typeId"] : 0;
        long value = 0;
        if (ht.ContainsKey("value"))
        {
            // A boxed int cannot be unboxed straight to long, so int and long are checked one by
            // one. Any other boxed type leaves value at 0.
            if(ht["value"].GetType() == typeof(int))
            {
                value = Convert.ToInt64((int)ht["value"]);
            }
            else if(ht["value"].GetType() == typeof(long))
            {
                value = (long)ht["value"];
            }
            
        }
        GameObject obj = null;
        // Defaults to LightEffect so HidePrize always gets a light, even for types that never turn
        // it on.
        GameObject light = LightEffect;
        string audioName = string.Empty;
        float aniTime = 1f;
        float energyAddAdvance = 0f;
        bool newIslandEnergy = false;

        Animator ani = null;
        Animation animation = null;

        // Stays set for the whole sequence; other code can read it to see that a prize animation
        // is running.
        Wheel.playing = true; 
        switch (stype)
        { 
            case "starMutiple":
                obj = Coins[2];             
                obj.SetActive(false);
                // The whole star sequence runs here and turns on the coin effect itself, so
                // aniTime 0 skips the extra wait.
                yield return StarMoneyEffect(value, obj);
                aniTime = 0f;
                break;
            case "money":      
                // Maps the money tier to a sound and one of three coin effects. A typeId outside
                // these six leaves obj null, and the SetActive below then throws.
                switch(typeId)
                {
                    case 1:
                        audioName = "WheelGoldSmall.mp3";        
                        obj = Coins[0];
                    break;
                    case 5:
                        audioName = "WheelGoldNormal.mp3";     
                        obj = Coins[0];
                    break;
                    case 8:
                        audioName = "WheelGoldMed.mp3";        
                        obj = Coins[1];
                    break;
                    case 6:
                        audioName = "WheelGoldGood.mp3";       
                        obj = Coins[1];
                    break;
                    case 10:
                        audioName = "WheelGoldGreat.mp3";        
                        obj = Coins[2];
                    break;
                    case 3:
                        audioName = "WheelGoldLarge.mp3";         
                        obj = Coins[1];
                    break;
                }
                // Turning the coin effect off for one frame and then on again restarts it, even if
                // an earlier win left it active.
                obj.SetActive(false);
                yield return 0;
                obj.SetActive(true);                
                AudioPlayer.Play(audioName);
                aniTime = 0f;

                Global.userData.ResumeMoney();
                break;
            case "fire":        
                aniTime = 3f;
                // "attackData" must be JsonData. The light turns on after 0.2 seconds, and the
                // second switch turns it off once the 3-second wait ends.
                EventCenter.Invoke("Attack",(JsonData)ht["attackData"]);
                AudioPlayer.Play("WheelWinAttack.mp3");

                light = LightEffect.gameObject;
                StartCoroutine(AniDelay(light, true,0.2f));
                break;                              
            case "steal":        
                light = LightEffect.gameObject;
                StartCoroutine(AniDelay(light, true, 0.5f));
                obj = this.transform.FindChild("Steal").gameObject;
                obj.SetActive(true);
                animation = obj.GetComponent<Animation>();
                if (animation != null)
                {
                    animation.Play();
                }
                aniTime = 4.167f;
                // In the steal guide step, the animation waits until the guide sets
                // wheelAnimationPaused. The "Default" clip and the sound are then frozen until it
                // is cleared, and the time already played is taken off aniTime. Example: pause
                // after 1.2 s leaves 4.167 - 1.2 = 2.967 s.
                if (Global.userData.guide == GuideStep.Steal)
                {
                    EventCenter.Invoke("Steal", (IslandData[]) ht["islandDatas"]);
                    int audioId = AudioPlayer.Play("WheelWinSteal.mp3");
                    float startTime = Time.time;
                    while (!NewbieGuide.wheelAnimationPaused)
                    {
                        yield return 0;
                    }
                    float pausedTime = Time.time - startTime;

                    // Speed 0 holds the clip on its current frame; speed 1 resumes it from there.
                    animation["Default"].speed = 0;
                    AudioPlayer.Pause(audioId);
                    while (NewbieGuide.wheelAnimationPaused)
                    {
                        yield return 0;
                    }
                    animation["Default"].speed = 1;
                    AudioPlayer.UnPause(audioId);
                    aniTime -= pausedTime;
                }
                else
                {
                    AudioPlayer.Play("WheelWinSteal.mp3");
                    EventCenter.Invoke("Steal", (IslandData[])ht["islandDatas"]);
                }
                break;
            case "tili":          
                // Reading energyEffect creates the instance on first use.
                obj = energyEffect;
                addEnergy.gameObject.SetActive(false);
                
                // The "+N" text is prepared but stays hidden until EnergyTextAni or
                // PlayNewIslandEnergy shows it.
                addEnergy.text = ht.ContainsKey("tmpEnergy") ? "+" + ((int)ht["tmpEnergy"]).ToString() : string.Empty;
                aniTime = 2.9f;
                newIslandEnergy = ht.ContainsKey("newIslandEnergy") && (bool)ht["newIslandEnergy"];
                bool showRate = ht.ContainsKey("showRate") && (bool)ht["showRate"];
                // The new-island path runs the energy sequence, the wheel item change and the
                // optional rate panel here, then sets aniTime to 0 so there is no second wait.
                if (newIslandEnergy)
                {
                    aniTime = 2.4F;
                    yield return PlayNewIslandEnergy(obj, addEnergy, aniTime, ht);
                    yield return OnWheelChange();
                    if (showRate)
                    {
                        StartCoroutine(UIRatePanel.Show(RateType.Rate));                         
                    }
                    aniTime = 0;
                }
                else
                {
                    obj.SetActive(true);
                    AudioPlayer.Play("WheelWinSpins.mp3");
                }
                break;                         
            case "shield":
                // Only a short pause; the shield effects start in the second switch.
                aniTime = 0.1f;
                break;
        }
        if (aniTime > 0f)
        {
            yield return new WaitForSeconds(aniTime);
        }
        // Shield keeps Wheel.playing set until ShieldFly clears it.
        if (stype != "shield")
        {
            Wheel.playing = false;
        }
        // obj and light go to HidePrize; for fire and shield obj is still null here.
        Hashtable htParam = Utils.Hash ("stype", stype, "obj", obj, "light", light);
        switch (stype)
        {
            case "money":
                // Money coins are hidden after 2.5 s, star coins after 1.5 s.
                htParam.Add("delay", 2.5f);
                StartCoroutine(HidePrize(htParam));
                break;
            case "starMutiple":
                htParam.Add("delay", 1.5f);
                StartCoroutine(HidePrize(htParam));
                break;
            case "fire":          
                light.SetActive(false);
                break;
            case "steal":
                if (animation != null)
                {
                    animation.Stop();
                }
                // HidePrize gets no "delay", so it hides the light and object right away. This
                // coroutine still waits 2 s before reporting completion.
                StartCoroutine(HidePrize(htParam));
                yield return new WaitForSeconds(2f);
                break;
            case "tili":    
                if (!newIslandEnergy)
                {
                    // "energy" must be a boxed int. The "noeffect" flag goes to the "AddEnergy"
                    // listeners with the new total.
                    EventCenter.Invoke("AddEnergy", Utils.Hash("energy", (int)ht["energy"], "noeffect", 1));
                    yield return new WaitForSeconds(energyAddAdvance);
                }
                else
                {
                    // Marks that PlayNewIslandEnergy already showed the "+N" text, so HidePrize
                    // only waits.
                    htParam.Add("NewIsland", true);
                }
                StartCoroutine(HidePrize(htParam));
                break;
            case "shield":
                light = LightEffect.gameObject;
                light.SetActive(true);
                obj = this.Shield.gameObject;
                ani = obj.GetComponent<Animator>();
                // The Animator drives the shield rotation. ShieldRotateFinished then takes over,
                // so shields end without a "PrizeAniFinished" here.
                ani.enabled = true;
                obj.SetActive(true);
                shieldAudioId = AudioPlayer.Play("WheelWinShield.mp3");
                // Guide step 5 covers the screen with a black mask for 4 seconds while the shield
                // plays.
                if(Global.userData.guide == 5)
                {
                    blackMaskForNewbieGuideShield.SetActive(true);
                    yield return new WaitForSeconds(4f);
                    blackMaskForNewbieGuideShield.SetActive(false);
                }
                break;
        }
        if (stype != "shield") 
        {
            SendMessageUpwards("PrizeAniFinished", stype);
        }
    }

    /// <summary>
    /// Waits delay seconds, then frame - 1 more frames before setting the active state. Example:
    /// frame 3 yields at i = 1 and 2 and applies at i = 3; frame 0 or 1 applies right after the
    /// delay.
    /// </summary>
    IEnumerator AniDelay(GameObject obj,bool Active, float delay = 0, float frame = 0)
    {
        yield return new WaitForSeconds(delay);
        int i = 0;
        while (true)
        {
            i++;
            if (i < frame)
            {
                yield return null;
            }
            else
            {
                break;
            }
        }

        obj.SetActive(Active);
    }

    IEnumerator HidePrize(Hashtable ht)
    {

        // Keys that are missing fall back to a zero delay, an empty type or null objects. Types
        // without a case here (fire, shield, empty) do nothing after the delay.
        float delay =  ht.ContainsKey("delay") ? (float)ht["delay"] : 0f;
        string stype = ht.ContainsKey("stype") ? (string)ht["stype"] : string.Empty;
        GameObject obj = ht.ContainsKey("obj") ? (GameObject)ht["obj"] : null;
        GameObject light = ht.ContainsKey("light") ? (GameObject)ht["light"] : null;
        yield return new WaitForSeconds(delay);
        switch (stype)
        {
            case "money":
            case "starMutiple":
                obj.SetActive(false);
                break;
            case "tili":
                // Energy cleanup hides the light, shows the "+N" text for 2 seconds (or just waits
                // 2 seconds on the new-island path), then hides the energy effect.
                light.SetActive(false);
                if (!ht.ContainsKey("NewIsland"))
                {
                    yield return EnergyTextAni();    
                }
                else
                {
                    yield return new WaitForSeconds(2f);
                }
                obj.SetActive(false);
                break;
            case "steal":
                light.SetActive(false);
                obj.SetActive(false);
                break;
        }
    }

    public IEnumerator EnergyTextAni(int count = 0)
    {
        // A count of 0 keeps whatever text was set before, such as the "+N" from "tmpEnergy"; a
        // nonzero count replaces it.
        if (count != 0)
        {
            addEnergy.text = "+" + count.ToString();
        }
        addEnergy.gameObject.SetActive(true);

        yield return new WaitForSeconds(2f);
        addEnergy.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts the player's stars up from 0, then drops in the multiplier image and fades it out.
    /// Next it pops the product of stars and multiplier, fires the coin effect, fades the text and
    /// restores the images' saved position and scale for the next run.
    /// </summary>
    IEnumerator StarMoneyEffect(long starMultiple, GameObject moneyEffect)
    {
        StarMoneyAni.SetActive(true);
        AudioPlayer.Play("WheelStarShow.mp3");
        long from = 0;
        long to = Global.userData.stars;
        levelText.gameObject.SetActive(true);
        const int frameCount = 35;
        levelText.text = "0";
        levelText.GetComponent<Animator>().enabled = true;
        
        AudioPlayer.Play("WheelStarEffect.mp3");
        for (int i = 0; i < frameCount; i++)
        {
            // Example with 20 stars: frame 7 shows round(20 * 7/35) = 4, and the last frame (34)
            // shows 19. The line after the loop sets the exact 20.
            int current = (int)Mathf.Round(Mathf.Lerp(from, to, (float)i / frameCount));
            levelText.text = current.ToString();
            yield return 0;
        }
        levelText.text = to.ToString();
        levelText.GetComponent<Animator>().enabled = false;
        levelText.transform.localScale = Vector3.one;
        yield return new WaitForSeconds(0.5f);
        levelText.gameObject.SetActive(false);
        xImg.sprite = multipleTexts.GetSprite(starMultiple);
        Vector3 oldxImgPos = xImg.rectTransform.localPosition;
        // Starts the multiplier image at z = -1.2; the tween below brings it back to its saved z
        // of 0 over 0.2 s.
        xImg.rectTransform.localPosition = new Vector3(oldxImgPos.x, oldxImgPos.y, -1.2f);
        xImgCanvasGroup.alpha = 1;
        xImg.gameObject.SetActive(true);
        AudioPlayer.Play("WheelStarx100.mp3");
        Tweener xImgPosTweener = HOTween.To(xImg.rectTransform, 0.2f, new TweenParms().Prop("localPosition", new Vector3(oldxImgPos.x, oldxImgPos.y, 0)).Ease(EaseType.EaseOutCirc));
        // The half-second wait covers the 0.2 s drop tween before the fade starts.
        yield return new WaitForSeconds(0.5f);
        Tweener tweener = HOTween.To(xImgCanvasGroup, 0.3f, "alpha", 0);
        yield return tweener.WaitForCompletion();
        Vector3 oldStarMoneyScale = starMoneyText.rectTransform.localScale;
        starMoneyTextCanvasGroup.alpha = 1;
        // Shows the product of stars and starMultiple, both long values.
        starMoneyText.text = Utils.FormatNum(Global.userData.stars * starMultiple);
        starMoneyText.gameObject.SetActive(true);
        AudioPlayer.Play("WheelStarCoin.mp3");
        Tweener starMoneyScaleTweener = HOTween.To(starMoneyText.rectTransform, 0.2f, new TweenParms().Prop("localScale", 1.3f * oldStarMoneyScale).Ease(EaseType.EaseOutBack));
        yield return starMoneyScaleTweener.WaitForCompletion();
        yield return new WaitForSeconds(0.5f);
        moneyEffect.SetActive(true);
        AudioPlayer.Play("WheelGoldExcellent.mp3");
        Global.userData.ResumeMoney();
        Tweener starMoneyAlphaTweener = HOTween.To(starMoneyTextCanvasGroup, 0.3f, "alpha", 0);
        yield return starMoneyAlphaTweener.WaitForCompletion();
        starMoneyText.gameObject.SetActive(false);
        xImg.gameObject.SetActive(false);
        // Restoring the saved position and scale keeps repeated wins from drifting the layout.
        xImg.rectTransform.localPosition = oldxImgPos;
        starMoneyText.rectTransform.localScale = oldStarMoneyScale;
        StarMoneyAni.SetActive(false);
    }

    /// <summary>
    /// "totalMoney" must be a boxed long and "energy" a boxed int. It restarts the energy effect
    /// and starts the gift box reward, hiding the gift box after 0.5 s. It then loads the wheel
    /// change effect, waits until the camera reaches ToPlay, waits animationTime and shows "+N"
    /// with the energy update for 2 s. Last, it waits for the money display update to finish.
    /// </summary>
    IEnumerator PlayNewIslandEnergy(GameObject energy, Text addEnergyText, float animationTime, Hashtable ht)
    {
        long tmpMoney = (long)ht["totalMoney"];
        energy.SetActive(false);
        Vector3 originPosition = energy.transform.position;
        Vector3 originEulerAngles = energy.transform.eulerAngles;
        Vector3 originScale = energy.transform.lossyScale;
        
        energy.SetActive(true);
        Coroutine corountine = StartCoroutine(GiftBox.Instance.ShowReward(null));
        yield return new WaitForSeconds(0.5f);
        Animator[] animators = energy.GetComponentsInChildren<Animator>();
        ParticleSystem[] particles = energy.GetComponentsInChildren<ParticleSystem>();
        GiftBox.Instance.gameObject.SetActive(false);
        yield return LoadWheelChangeEffect();
        // Waits frame by frame until Global.camera reaches ToPlay.
        while (Global.camera.status != CameraStatus.ToPlay)
        {
            yield return 0;
        }
        AudioPlayer.Play("WheelWinSpins.mp3");
        // A negative time is clamped to 0, and a warning is logged.
        if (animationTime < 0f)
        {
            animationTime = 0f;
            Debug.LogWarning("Wheel energy animation time not enough.");
        }
        yield return new WaitForSeconds(animationTime);
        Utils.SetMainUIActive(true);
        addEnergyText.gameObject.SetActive(true);
        EventCenter.Invoke("AddEnergy", Utils.Hash("energy", (int)ht["energy"], "noeffect", 1));
        yield return new WaitForSeconds(2f);
        addEnergyText.gameObject.SetActive(false);
        energy.SetActive(false);
        // The coroutine ends only when the money update tween has finished.
        yield return  UserProperty.UpdateMoney(tmpMoney).Settings(false, true).WaitForCompletion();
    }

    /// <summary>
    /// Must finish before OnWheelChange shows WheelChangeAni. The instance is parented with
    /// worldPositionStays false, so it keeps its local prefab layout under WheelChangeAni.
    /// </summary>
    IEnumerator LoadWheelChangeEffect()
    {
        WheelChangeEffectRequest = GameAssets.LoadAsync<GameObject>("WheelEffect/WheelChangeEffect/ZhuanpanBianshen");
        yield return WheelChangeEffectRequest;
        GameObject go = Instantiate(WheelChangeEffectRequest.asset as GameObject);
        go.transform.SetParent(WheelChangeAni.transform, false);
    }
    
    IEnumerator OnWheelChange()
    {
        // With no changed item (index below 0 or changedItem null) nothing changes.
        int index = Global.wheelData.changedItemIndex;
        if (index < 0 || Global.wheelData.changedItem == null)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.5f);
        AudioPlayer.Play("WheelChange.mp3");
        WheelChangeAni.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        texts[index].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.8f);
        // The new sprite comes from the item now stored at that index; any type other than
        // "starMutiple" uses the money sprites.
        Sprite newSprite;
        if (Global.wheelData.items[index].type == "starMutiple")
        {
            newSprite = starTexts.GetSprite(Global.wheelData.items[index].value);
        }
        else
        {
            newSprite = moneyTexts.GetSprite(Global.wheelData.items[index].value);
        }
        changingItem.sprite = newSprite;
        changingItem.SetNativeSize();
        texts[index].sprite = newSprite;
        texts[index].SetNativeSize();
        // Turns changingItem's parent to the slot's parent angle, so tweening to the slot's local
        // position moves the item along that slot's direction on the wheel.
        changingItem.transform.parent.localEulerAngles = texts[index].transform.parent.localEulerAngles;
        changingItem.transform.localPosition = initChangingItemPosition;
        changingItem.gameObject.SetActive(true);
        Tweener tweener = HOTween.To(changingItem.transform, 0.5f, new TweenParms().Prop("localPosition", texts[index].transform.localPosition).Ease(EaseType.EaseOutQuad));
        // Polls the tween each frame; the real slot image reappears only after the moving copy has
        // arrived.
        while (!tweener.isComplete)
        {
            yield return 0;
        }
        texts[index].gameObject.SetActive(true);
        changingItem.gameObject.SetActive(false);
        yield return new WaitForSeconds(2f);
        WheelChangeAni.SetActive(false);
        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop destroys each child.
        for(int i = 0; i < WheelChangeAni.transform.childCount; i++)
        {
            Destroy(WheelChangeAni.transform.GetChild(i).gameObject);
        }
        // Unloads the asset only after its instances are destroyed, then clears the changed item
        // so it is not played again.
        WheelChangeEffectRequest.Unload();
        Global.wheelData.ResetChangedItem();
    }

    void CashkingEffect()
    {
        // Turning it off first restarts the effect; it only shows while the camera status is Play.
        CashkingHeadEffect.gameObject.SetActive(false);
        if (Global.camera.status == CameraStatus.Play)
        {
            CashkingHeadEffect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Last status that Update passed to WheelEffectAni.
    /// </summary>
    private int mStatus;

    /// <summary>
    /// Status 1 restarts the rotate effect with Ani0's particles looping and hides Ani4. Status 3
    /// stops the looping so the particles run out. Status 4 shows Ani4. Statuses 0, 2 and any
    /// others change nothing.
    /// </summary>
    void WheelEffectAni(int status, float percent)
    {
        if (status == 0)
        {
            return;
        }
        switch (status)
        {
            case 1:
                RotateEffect.SetActive(false);
                RotateEffect.SetActive(true);
                rotateEffect.Ani0.GetComponent<ParticleSystem>().loop = true;
                rotateEffect.Ani4.SetActive(false);
                break;
            case 2: 
                break;
            case 3:
                rotateEffect.Ani0.GetComponent<ParticleSystem>().loop = false;
                break;
            case 4:
                rotateEffect.Ani4.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns Ani10 by 6 degrees per frame around z. Example: after 15 frames it stands at 90
    /// degrees. It stops once the static status reaches 4; the check comes after the rotation, so
    /// that frame's step is still applied.
    /// </summary>
    IEnumerator ParticleAni()
    {
        Transform trans = rotateEffect.Ani10.GetComponent<Transform>();
        // Assigning this Vector4 to localEulerAngles converts it to a Vector3 and drops w.
        Vector4 vec = new Vector4(0f, 0f, 0f);
        int i = 0;
        while (true)
        {
            vec.z = i++ * 6;
            trans.localEulerAngles = vec;
            if (status == 4)
            {
                break;
            }
            yield return 0;
        }
    }
}
