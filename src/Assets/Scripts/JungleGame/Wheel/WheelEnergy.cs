/*
 * Shows the wheel's energy count, extra energy, a countdown to the next energy, and an energy bar
 * animated through a texture offset. While enabled it listens for "AddEnergy" events carrying a
 * Hashtable, and most updates funnel into _EnergyAni, which writes Global.wheelData.energy, starts
 * or stops the countdown coroutine, refreshes the texts and plays the bar animation. The countdown
 * decrements Global.wheelData.nextEnergyTime once per second; when it runs down it asks the server
 * for an exchange, whose answer goes back into _EnergyAni.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;

public class WheelEnergy:MonoBehaviour
{
    [SerializeField]
    private Text energy;
    [SerializeField]
    private Text extra;
    [SerializeField]
    private Text nextTime;
    /// <summary>
    /// Child lookup happens once and is then cached in _nextSpins; the extraEnergy property below
    /// works the same way.
    /// </summary>
    GameObject nextSpins
    {
        get
        {
            if (_nextSpins == null)
            {
                _nextSpins = transform.FindChild("Container/ExtraText/nextTime").gameObject;
            }
            return _nextSpins;
        }
    }
    GameObject extraEnergy
    {
        get
        {
            if (_extraEnergy == null)
            {
                _extraEnergy = transform.FindChild("Container/ExtraText/ExtraSpins").gameObject;
            }
            return _extraEnergy;
        }
    }
    /// <summary>
    /// Guards against starting a second countdown; _EnergyAni also clears it when it stops the
    /// coroutine, because a stopped coroutine never reaches its own reset.
    /// </summary>
    bool isEnergyCutDownRunning = false;
    GameObject _nextSpins;
    GameObject _extraEnergy;

    /// <summary>
    /// Handle from CoroutineProxy, so the countdown runs outside this component and has to be
    /// stopped through CoroutineProxy.Stop.
    /// </summary>
    Coroutine c;

    void Start()
    {

        _Init();
    }

    void OnEnable()
    {
        // Subscribed only while enabled; OnDisable removes the same pair of handlers.
        EventCenter.AddListener("AddEnergy", OnAddEnergy);
        EventCenter.AddListener("NewbieGuideFinish", OnNewGuideFinish);
    }

    void OnDisable()
    {
        EventCenter.RemoveListener("AddEnergy", OnAddEnergy);
        EventCenter.RemoveListener("NewbieGuideFinish", OnNewGuideFinish);
    }

    void OnNewGuideFinish(object o)
    {
        // Re-sends the current energy with "noeffect", so the display refreshes without the energy
        // effect.
        EventCenter.Invoke("AddEnergy", Utils.Hash("energy", Global.wheelData.energy,"noeffect",1));
    }
    void OnAddEnergy(object args)
    {
        StartCoroutine(AddEnergy(args));
    }
    IEnumerator AddEnergy(object args)
    {
        // Expected keys: "delay" (boxed float seconds), "nextTili" (boxed int seconds), "energy"
        // (boxed int new total), "effect" and "noeffect"; the unboxing casts throw
        // InvalidCastException if a value was boxed as another type.
        Hashtable ht = (Hashtable)args;

        if (ht.ContainsKey("delay"))
            yield return new WaitForSeconds((float)ht["delay"]);

        if (ht.ContainsKey("nextTili"))
            Global.wheelData.nextEnergyTime = (int)ht["nextTili"];

        if (ht.ContainsKey("energy"))
        {
            if ((int)ht["energy"] > Global.wheelData.energy)
            {
                AudioPlayer.Play("TiliAugment.mp3");
            }


            if (ht.ContainsKey("effect"))
            {
                // With "effect" the display update is left to the "AddEnergyEffect" listener,
                // which gets the difference; this branch does not call _EnergyAni, so energy is
                // not written here.
                EventCenter.Invoke("AddEnergyEffect", Utils.Hash("tmpEnergy", (int)ht["energy"] - Global.wheelData.energy, "energy", (int)ht["energy"], "stype", "tili","effect",(int)ht["effect"]));
            }
            else
            {
                // The effect is shown unless "noeffect" is present.
                _EnergyAni(Global.wheelData.energy,(int)ht["energy"],!ht.ContainsKey("noeffect"));
            }
        }
    }

    void _Init()
    {
        UpdateEnergyText();
        // On start the bar animates up from empty to the current energy.
        _EnergyAni(0,Global.wheelData.energy);
    }


    void UpdateEnergyText()
    {
        Hashtable ht = new Hashtable();
        // Count is capped for display, e.g. energy 12 with max 10 shows "10/10", and the extra
        // text then receives 2 through the Wheel.addExtra template.
        ht["energy"] = Mathf.Min(Global.wheelData.energy, Global.wheelData.maxEnergy)+"/"+Global.wheelData.maxEnergy;
        energy.text = (string)ht["energy"];
        if (Global.wheelData.energy > Global.wheelData.maxEnergy)
        {
            ht["extra"]  = string.Format(Language.GetText("Wheel.addExtra"), (Global.wheelData.energy - Global.wheelData.maxEnergy));
            extra.text = (string)ht["extra"];
        }

        // While the guide value is above zero, this text replaces any extra-energy text set above.
        if (Global.userData.guide > 0)
        {
            extra.text = Language.GetText("UI.shop.SPINS");
        }
    }
	
    public string formatNextTime( ){
        string s = string.Empty;
        // Integer division already floors for positive values, e.g. 3725 gives hour 1, minute 2,
        // second 5 and "1:02:05"; 125 gives "02:05" with no hour part.
        int hour = Mathf.FloorToInt(Global.wheelData.nextEnergyTime / 3600);
        if (hour > 0)
        {
            s += string.Format("{0:0}:", hour);
        }

        int min = Mathf.FloorToInt(Global.wheelData.nextEnergyTime / 60) % 60;
        s += string.Format("{0:00}:", min);

        int sec = Global.wheelData.nextEnergyTime % 60;
        s += string.Format("{0:00}", sec);
        return s;
    }

    IEnumerator EnergyCutDown()
    {
        nextTime.gameObject.SetActive(true);
        isEnergyCutDownRunning = true;
        Hashtable ht = new Hashtable();

        string lanTpl = Language.GetText("Wheel.cutdown");
        bool isTimeExchange = false;
        // Pre-decrement, so the loop ends when the counter reaches 0; a start value of 1 exits at
        // once with no exchange.
        while (--Global.wheelData.nextEnergyTime > 0)
        {
            ht["nextTiliTime"] = string.Format(lanTpl, Global.wheelData.recover, formatNextTime());
            nextTime.text = (string)ht["nextTiliTime"];
            yield return new WaitForSeconds(1f);
            // Set only when the counter has reached 1 after a wait, so the following decrement
            // ends the loop, e.g. 3 → 2 → 1 (flag set) → 0, then EnergyExchange runs.
            if (Global.wheelData.nextEnergyTime == 1)
                isTimeExchange = true;
        }
        isEnergyCutDownRunning = false;
        nextTime.gameObject.SetActive(false);
        if (isTimeExchange)
            EnergyExchange();

    }
    void EnergyExchange()
    {
        // A "ret" of 0 means success; a missing key yields int.MinValue and is treated as failure.
        HTTP.Submit("zhuanpan/exchange", null, (JsonData ret) => { 
            int state = JsonUtils.GetInt(ret, "ret", int.MinValue);
            if (state == 0)
            {
                JsonData data = JsonUtils.GetJson(ret, "data");
                int nextTime = JsonUtils.GetInt(data, "time", 0);
                if (nextTime > 0)
                    Global.wheelData.nextEnergyTime = Global.wheelData.nextEnergyTime = nextTime;
                _EnergyAni(Global.wheelData.energy,JsonUtils.GetInt(ret["data"], "tili", 0));
            }
        });
    }

    void _EnergyAni(int from, int to, bool showEnergyEffect = false)
    {
        // Energy is written first so the branches below and UpdateEnergyText use the new value.
        Global.wheelData.energy = to;
        // Exactly full: stop any countdown and show the full text.
        if (to == Global.wheelData.maxEnergy)
        {
            extraEnergy.SetActive(true);
            extra.text = Language.GetText("Wheel.energyFull");
            isEnergyCutDownRunning = false;
            if (c != null)
            {
                CoroutineProxy.Stop(c);
                c = null;
            }
        }
        else if (to >= Global.wheelData.maxEnergy && isEnergyCutDownRunning)
        {
            if (c != null)
            {
                CoroutineProxy.Stop(c);
                c = null;
            }
            isEnergyCutDownRunning = false;
        }
        else if (to < Global.wheelData.maxEnergy && !isEnergyCutDownRunning && Global.userData.guide ==0)
        {

            if (Global.wheelData.nextEnergyTime <= 0)
                Global.wheelData.nextEnergyTime = 3600;
            c = CoroutineProxy.Start(EnergyCutDown());
            isEnergyCutDownRunning = true;
        }

        nextSpins.SetActive(isEnergyCutDownRunning);
        extraEnergy.SetActive(to >= Global.wheelData.maxEnergy || Global.userData.guide > 0);

        UpdateEnergyText();

        // Bar values are capped at max, e.g. going from 12 to 8 with max 10 animates from 10 to 8.
        int realFrom = Mathf.Min(from, Global.wheelData.maxEnergy);
        int realTo = Mathf.Min(to, Global.wheelData.maxEnergy);
        StartCoroutine(Play_EnergyAni(realFrom,realTo,showEnergyEffect));
    }


    IEnumerator Play_EnergyAni(int start, int end,bool showEnergyEffect = false)
    {
        if (showEnergyEffect)
        {

            EventCenter.Invoke("TiliEffect", Utils.Hash("energy", end, "start", start));

        }

        float minUv = .51f;
        float maxUv = .993f;

        MeshRenderer mr = transform.parent.FindChild("Energy").GetComponent<MeshRenderer>();
        Material material = mr.GetSharedMaterial();
        Vector2 uv = material.mainTextureOffset;
        // Energy maps linearly onto U offsets 0.51 to 0.993, e.g. 5 of 10 gives 0.5 × 0.483 + 0.51
        // = 0.7515.
        float startUVX = start / (float)Global.wheelData.maxEnergy * (maxUv - minUv) + minUv;
        float endUVX = end / (float)Global.wheelData.maxEnergy * (maxUv - minUv) + minUv;
        // Sixty frames; i starts at 1, so the first frame is already one step in and the last
        // lands exactly on endUVX.
        for (int i = 1; i <= 60; i++)
        {
            uv.x = EasingCurves.linear(startUVX, endUVX, i / 60f);
            material.mainTextureOffset = uv;
            yield return 0;
        }
        // The trailing wait shrinks by 0.1 s per unit of change, e.g. a change of 3 waits 0.7 s.
        yield return new WaitForSeconds(1f - Mathf.Abs(end - start) * 0.1f);
    }

    IEnumerator EnergyCutdownEffect(int energy)
    {
        float startX = -113f;
        float endX = 105f;
        float topY = -228f;
        float bottomY = -272f;

        // Integer division happens before the float conversion, e.g. max 5 gives 2, not 2.5.
        float halfMaxEnergy = Global.wheelData.maxEnergy / 2;

        Transform energyCutdownEffect = transform.parent.FindChild("Energy/EnergyHolder");
        Vector3 position = new Vector3(0, 0, -0.38f);
        // Up to half, the holder moves from the top left (x −113, y −228) to the bottom center;
        // above half, it moves from the bottom center to the top right; energy equal to half lands
        // at x 0, y −272.
        if (energy <= Global.wheelData.maxEnergy / 2)
        {
            position.x = EasingCurves.linear(startX, 0, energy / halfMaxEnergy);
            position.y = EasingCurves.linear(topY, bottomY, energy / halfMaxEnergy);
        }
        else
        {

            position.x = EasingCurves.linear(0, endX, (energy - halfMaxEnergy) / halfMaxEnergy);
            position.y = EasingCurves.linear(bottomY, topY, (energy - halfMaxEnergy) / halfMaxEnergy);
        }
        energyCutdownEffect.localPosition = position;
        energyCutdownEffect.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        energyCutdownEffect.gameObject.SetActive(false);
    }

    IEnumerator NotEnoughtEffect()
    {
        Text energyText = transform.FindChild("Container/Energy").GetComponent<Text>();
        Color32 red = new Color32(255, 0, 0, 255);
        Color32 white = new Color32(255, 255, 255, 255);
        // Three red/white flashes of 0.1 s each, 0.6 s in total, ending white.
        for (int i = 3; i > 0; i--)
        {
            energyText.color = red;
            yield return new WaitForSeconds(0.1f);
            energyText.color = white;
            yield return new WaitForSeconds(0.1f);
        }
    }

}
