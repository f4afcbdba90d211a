/*
 * Spins the wheel with a frame-driven state machine. Play starts speeding up and spends one
 * energy; HttpRequest supplies the reward index once it is known; Update then moves through
 * constant speed, a curved slowdown, a linear slowdown that lands on a computed angle, an optional
 * rollback or corrective tween, and finishes by sending "RotateFinished" upward. Each Update first
 * applies the current step's speed and effects, then rotates by that speed in degrees, then checks
 * the step's exit condition. Speed also drives a mask shader value, the canvas alpha and the
 * static WheelEffect status and percent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class WheelRotate : MonoBehaviour
{
    /// <summary>
    /// Mask percent set while the wheel rests.
    /// </summary>
    const float minSpeed = 0f;
    const float maskSpeed = 1f;
    /// <summary>
    /// In Update it is compared with elapsed milliseconds; in HttpRequest it is the threshold for
    /// the random isSlow choice.
    /// </summary>
    const float minNormalTime = 0.2f;
	
    public CanvasGroup Canvas;
    #region data object
    /// <summary>
    /// Per-spin state; Reset clears it between spins and sets waitFrame to 1, so FinishWaiting
    /// lasts one frame; slowAngle is not cleared but is recomputed in CalculateRotateData before
    /// use.
    /// </summary>
    struct RotateData
    {
        public float speed;
        public long startTime;
        public float finalAngle;
        public RotateStep step;
        public int curveConsumeFrame;

        public float perSlowdownAngle;
        public float slowAngle;

        public bool isRoolback;
        public bool isEmergency;
        public float rollbackAngle;
        public float rollbackTime;
        
        public int waitFrame;

        public void Reset()
        {
            speed = 0;
            startTime = 0;
            step = RotateStep.Idle;
            finalAngle = 0;
            curveConsumeFrame = 0;
            perSlowdownAngle = 0;
            isRoolback = false;
            isEmergency = false;
            rollbackAngle = 0;
            rollbackTime = 0;

            waitFrame = 1;
        }
    }

    /// <summary>
    /// RollBackWaiting and FixWaiting move on only through tween completion callbacks.
    /// </summary>
    enum RotateStep : byte
    {
        Idle = 0,
        SpeedUp = 10,
        NorMalSpeed = 20,

        SlowDownWithCurve = 30,
        SlowDown = 40,
        RollBack = 50,
        RollBackWaiting = 60,

        LastFix = 70,
        FixWaiting = 80,

        FinishWaiting = 90,

        Finish = 100,
    }
    #endregion
    float initialAngle;

    RotateData _rotateData;

    /// <summary>
    /// True from the Update that leaves FinishWaiting until the next Update, which resets the state
    /// to Idle.
    /// </summary>
    public bool isFinish { get { return _rotateData.step == RotateStep.Finish; } }

    float rollBackPerAngleTime = 1.7f;
    /// <summary>
    /// 36 degrees per slot, so GetAngle with a non-negative index assumes 10 slots.
    /// </summary>
    float perAngle = 36f;

    float maxSpeed = 30f;
    float transitionSpeedSlow = 14f;
    float transitionSpeedQuick = 14f;
    /// <summary>
    /// Both fields are 14, so isSlow gives 14 either way with these values.
    /// </summary>
    float transitionSpeed
    {
        get { return isSlow ? transitionSpeedSlow : transitionSpeedQuick; }
    }
    float transitionTime = 1.5f;

    bool isSlow = false;

	
    void Awake()
    {
        // Offset by half a slot, e.g. 10 items add 18 degrees to the current z.
        initialAngle = transform.localEulerAngles.z + 360f / Global.wheelData.items.Length / 2;
    }

    void Start()
    {
        maskMaterial.SetFloat("_Percent", minSpeed);
    }

    float TimeToFrame(float time)
    {
        // E.g. 1.5 s at 60 frames per second gives 90 frames.
        return Mathf.Floor(time * Config.TargetFrameRate);
    }


    public void Play()
    {
        // Ignored while a spin is in progress.
        if (_rotateData.step != RotateStep.Idle)
            return;

        _rotateData.Reset();
        isHttpBack = false;

        _rotateData.step = RotateStep.SpeedUp;
        _rotateData.startTime = GetMilliTimeStamp();

        // The energy is spent at spin start by broadcasting one less than the current energy.
        EventCenter.Invoke("AddEnergy",Utils.Hash("energy",Global.wheelData.energy - 1));

        AudioPlayer.Play(new AudioParms("WheelEnergyUse.mp3"));
        // Loop id is kept so CalculateRotateData and the Finish step can stop it.
        audioId = AudioPlayer.Play(new AudioParms("WheelSpinLoop.mp3").Loop());
    }

    int rewardIndex = -1;
    public void HttpRequest(int rewardIndex, bool special = false)
    {
        // 防止在速度太慢是触发点击lastwin按钮导致回调错误方法
        if (_rotateData.step == RotateStep.Idle)
        {
            SendMessageUpwards("RotateFinished");
            return;
        }
        this.rewardIndex = rewardIndex;
        if (special)
        {
            // Range(0, 100) yields 0 to 99, so values up to 50 give a 51 in 100 chance of
            // rollback.
            int probability = UnityEngine.Random.Range(0, 100);
            if (probability <= 50)
            {
                _rotateData.isRoolback = true;
            }
        }
        // isHttpBack lets NorMalSpeed move on; isSlow is true for about 80 percent of spins.
        isHttpBack = true;
        isSlow = UnityEngine.Random.value > minNormalTime;
    }

    bool isHttpBack = false; 
    int audioId;

    void Update()
    {
        if (_rotateData.step == RotateStep.Idle)
            return;

        maskMaterial.SetFloat("_Percent", _rotateData.speed / maxSpeed);
        // Alpha falls as speed rises, clamped to 0.1–1, e.g. speed 15 gives 0.5 and speed 30 gives
        // 0.1.
        Canvas.alpha = Mathf.Clamp(1 - _rotateData.speed / maxSpeed, 0.1f, 1f);
        switch (_rotateData.step)
        {
            case RotateStep.SpeedUp:
            {
                    WheelEffect.status = 1;
                // One degree per frame faster, so reaching maxSpeed 30 takes 30 frames.
                _rotateData.speed++;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;
            }
                break;
            case RotateStep.NorMalSpeed:
            {
                    WheelEffect.status = 2;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;
            }
                break;
            case RotateStep.SlowDownWithCurve:
            {
                float start = maxSpeed;
                float end = transitionSpeed;
                // The frame counter increments before use, and the lerp runs from maxSpeed rather
                // than the current speed, e.g. frame 45 of 90 gives 22.
                _rotateData.speed = Mathf.Lerp(start, end, (++_rotateData.curveConsumeFrame) / TimeToFrame(transitionTime));
                    WheelEffect.status = 3;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;

                }
                break;
            case RotateStep.SlowDown:
            {
                    WheelEffect.status = 3;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;
                // Fixed per-frame decrement from CalculateRotateData, floored at zero.
                _rotateData.speed = Mathf.Max(0, _rotateData.speed - _rotateData.perSlowdownAngle);
            }
                break;
            case RotateStep.RollBack:
            {
                // The step changes before the tween starts, so the tween is created only once; its
                // callback moves on to FinishWaiting.
                _rotateData.step = RotateStep.RollBackWaiting;

                Vector3 rEulers = transform.localEulerAngles;
                rEulers.z = _rotateData.finalAngle;
                HOTween.To(transform, _rotateData.rollbackTime,new TweenParms().Prop("localEulerAngles",rEulers).Ease(EaseType.Linear)
                    .OnComplete(p_callbackData =>
                    {
                        _rotateData.step = RotateStep.FinishWaiting;
                    }));
            }
                break;
            case RotateStep.RollBackWaiting:
            {

            }
                break;
            case RotateStep.LastFix:
            {
                Vector3 rEulers = transform.localEulerAngles;
                rEulers.z = _rotateData.finalAngle;

                // The second switch moves LastFix to FixWaiting in the same frame, so this tween
                // starts once; e.g. 10 items and 18 degrees off gives 1.7 / 1.6 / 10 × 18 ≈ 1.91
                // s.
                HOTween.To(transform,
                    rollBackPerAngleTime / 1.6f / Global.wheelData.items.Length *
                    GetAbsAngleBetweenTwo(transform.localEulerAngles.z, _rotateData.finalAngle),
                    new TweenParms().Prop("localEulerAngles", rEulers).Ease(EaseType.EaseOutQuart)
                        .OnComplete(p_callbackData => _rotateData.step = RotateStep.FinishWaiting));
            }
                break;
            case RotateStep.FixWaiting:
            {
                    WheelEffect.status = 4;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;
                }
                break;
            case RotateStep.FinishWaiting:
            {
                    WheelEffect.status = 4;
                    WheelEffect.percent = _rotateData.speed / maxSpeed;
                }
                break;
            case RotateStep.Finish:
            {
                // Logs when the wheel stopped one degree or more away from the target.
                if (GetAbsAngleBetweenTwo(transform.localEulerAngles.z, _rotateData.finalAngle) >= 1)
                {
                    Debug.Log("Need Fix again：" + transform.localEulerAngles.z + ",final angle:" + _rotateData.finalAngle);
                }
                // Reset puts the step back to Idle, so the next Update returns early and Play can
                // start a new spin.
                _rotateData.Reset();
                SendMessageUpwards("RotateFinished");
                AudioPlayer.Stop(audioId);
            }
                break;
            default:
            {
                break;
            }
        }
        if (_rotateData.speed > 0)
        {
            Vector3 angle = transform.localEulerAngles;
            // Decreasing z turns the wheel clockwise; this runs after the step logic, so the speed
            // set this frame is applied this frame.
            angle.z -= _rotateData.speed;
            transform.localEulerAngles = angle;
        }
        switch (_rotateData.step)
        {
            case RotateStep.SpeedUp:
            {
                if (_rotateData.speed >= maxSpeed)
                {
                    _rotateData.step = RotateStep.NorMalSpeed;
                }
            }
                break;
            case RotateStep.NorMalSpeed:
            {
                long timeStamp = GetMilliTimeStamp();
                // Requires the server answer; elapsed milliseconds are compared with
                // minNormalTime.
                if (isHttpBack && timeStamp - _rotateData.startTime > minNormalTime)
                {
                    _rotateData.step = RotateStep.SlowDownWithCurve;
                }
            }
                break;
            case RotateStep.SlowDownWithCurve:
            {
                if (_rotateData.curveConsumeFrame >= TimeToFrame(transitionTime))
                {
                    _rotateData.step = RotateStep.SlowDown;
                    // Target and per-frame decrement are computed from the speed left after the
                    // curve.
                    CalculateRotateData();
                }
            }
                break;
            case RotateStep.SlowDown:
            {
                if (_rotateData.speed <= 0)
                {
                    // At zero speed: rollback if requested, a corrective tween if the shortest
                    // distance is one degree or more, otherwise finish.
                    if (_rotateData.isRoolback)
                    {
                        _rotateData.step = RotateStep.RollBack;
                    }
                    else if (GetAbsAngleBetweenTwo(transform.localEulerAngles.z, _rotateData.finalAngle) >= 1f)
                    {
                        _rotateData.step = RotateStep.LastFix;
                    }
                    else
                    {
                        _rotateData.step = RotateStep.FinishWaiting;
                    }
                }
            }
                break;
            case RotateStep.RollBackWaiting:
            {

            }
                break;
            case RotateStep.LastFix:
            {
                _rotateData.step = RotateStep.FixWaiting;
            }
                break;
            case RotateStep.FixWaiting:
            {

            }
                break;
            case RotateStep.FinishWaiting:
            {
                // With waitFrame 1 after Reset, the pre-decrement reaches 0 on the first frame
                // here.
                if (--_rotateData.waitFrame == 0)
                {
                    _rotateData.step = RotateStep.Finish;
                }
            }
                break;
            case RotateStep.Finish:
            {
                _rotateData.step = RotateStep.Idle;
            }
                break;
        }
    }

    public float GetAngle(int index)
    {
        // A negative index picks a random slot from initialAngle, e.g. 10 items and slot 3 give
        // initialAngle + 108; otherwise index 2 gives (360 − 72) % 360 = 288 and index 0 gives 0.
        return index < 0 ? initialAngle + 360f / Global.wheelData.items.Length * UnityEngine.Random.Range(0, Global.wheelData.items.Length) : (360 - index * perAngle) % 360;
    }
   
    void CalculateRotateData()
    {
        // rewardIndex 1 maps to slot 0, and rewardIndex 0 or −1 gives a negative argument and so a
        // random angle.
        _rotateData.finalAngle = GetAngle(rewardIndex - 1);
        // Clockwise distance still to travel from the current z to the target.
        _rotateData.slowAngle = GetAngleBetweenTwo(transform.localEulerAngles.z, _rotateData.finalAngle);

        AudioPlayer.Stop(audioId);
        AudioParms p = new AudioParms();
        if (rewardIndex >= 0)
        {
            // Adds one full turn when rolling back or when less than 120 degrees remain, e.g. 90
            // becomes 450.
            if (_rotateData.isRoolback || _rotateData.slowAngle < 120f)
            {
                _rotateData.slowAngle += 360f;
                p.name = _rotateData.isRoolback ? "SpinEnd5b.mp3" : "SpinEnd2b.mp3";
            }
            else
            {
                p.name = "SpinEnd1a.mp3";
            }
        }
        else
        {
            p.name = "SpinEnd1a.mp3";
        }
        audioId = AudioPlayer.Play(p);
        
        if (_rotateData.isRoolback)
        {
            // Unity's integer Range excludes the maximum, so this is always 1: one slot, 36
            // degrees past the target and a 1.7 s tween back.
            int roolbackItemCount = UnityEngine.Random.Range(1, 2);
            _rotateData.rollbackTime = rollBackPerAngleTime * roolbackItemCount;
            _rotateData.rollbackAngle = perAngle * roolbackItemCount;
            _rotateData.slowAngle += _rotateData.rollbackAngle;
        }
        // The decrement is applied before each rotation, so the +1 makes the travel come out
        // exact, e.g. speed 14 and slowAngle 420 give 61 frames, a decrement of 14/61, and 61 × 14
        // − 14 × 31 = 420 degrees.
        float frame = _rotateData.slowAngle / (_rotateData.speed / 2f) + 1;
        slowdownFrame = frame;
        _rotateData.perSlowdownAngle = _rotateData.speed / frame;
    }

    #region helper
    static float _slowdownFrame = 0;
    public static float slowdownFrame
    {
        get { return _slowdownFrame; }
        set { _slowdownFrame = value; }
    }

    public static long GetMilliTimeStamp()
    {
        // Milliseconds since the Unix epoch in UTC.
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64(ts.TotalMilliseconds);
    }
    /// <summary>
    /// 由于start与end都控制在到360范围，因此简单的用小的减大的即可
    /// </summary>
	public static float GetAngleBetweenTwo(float start, float end) {
        //因此时end每次都比start要大（z轴逆时针），图片中也是逆时针
        if (start < end)
        {
            // Wrapping start up one turn keeps the clockwise distance positive, e.g. start 30 and
            // end 300 give 390 − 300 = 90, while start 300 and end 30 give 270.
            start += 360;
        }
        return start - end;
    }
    public static float GetAbsAngleBetweenTwo(float start, float end)
    {
        float small = Mathf.Min(start, end);
        float bigger = Mathf.Max(start, end);
        float result = bigger - small;
        result = Mathf.Abs(result);
        // Over 180 degrees, the wrapped distance is used, e.g. 350 and 10 give d1 160 and d2 20,
        // so the result is 20.
        if (result > 180)
        {
            float rsmall1 = small + 180;
            float d1 = Mathf.Abs(rsmall1 - bigger);
            float rsmall2 = small + 360;
            float d2 = Mathf.Abs(rsmall2 - bigger);
            result = Mathf.Min(d1, d2);
        }
        return result;
    }
    #endregion

    private Material _maskMaterial;

    private Material maskMaterial
    {
        get
        {
            if (_maskMaterial == null)
            {
                // Found once and cached in _maskMaterial.
                _maskMaterial = transform.FindChild("Rotate").GetComponent<MeshRenderer>().GetSharedMaterial();
            }
            return _maskMaterial;
        }
        
    }
}
