/*
 * Moves the game camera between named views by firing Animator triggers and integers, and tracks
 * which view it is in or heading to through status, destStatus and previousStatus. Play is the
 * entry point: it waits for the animator to be paused and not busy, fires the transition, and then
 * waits until status reaches the destination, which PauseAnimation sets when a transition ends by
 * freezing the animator. In the Island view the animator is switched off so touch twist orbits the
 * camera around the player's island and pinch changes the field of view. Focus, Follow with
 * FollowBack, and Shake also move the transform, disabling the animator or waiting for it first.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Lean;
using System.Collections.Generic;

/// <summary>
/// Registers itself as Global.camera in Awake. Other code drives it through the coroutines and
/// flags below.
/// </summary>
public class GameCamera : MonoBehaviour
{
    /// <summary>
    /// Set when the selected-steal transition starts and cleared by StealToPlay.
    /// </summary>
    [HideInInspector]
    public bool stealing = false;

    [HideInInspector]
    public Camera cameraComponent;

    /// <summary>
    /// True while a coroutine here is toggling the animator or shaking. Play will not start a
    /// transition until it is false again.
    /// </summary>
    [HideInInspector]
    public bool busy;

    /// <summary>
    /// Animator parameter names. The first four name target states or triggers that jump straight
    /// to a view, and the To... triggers start the animated transitions.
    /// </summary>
    private class Parameters
    {
        public const string Play = "Play";
        public const string Island = "Island";
        public const string Map = "Map";
        public const string Sky = "Sky";

        public const string ToPlay = "ToPlay";
        public const string ToIsland = "ToIsland";
        public const string ToAttack = "ToAttack";
        public const string ToSteal = "ToSteal";
        public const string StealIndex = "StealIndex";
        public const string ToNewIsland = "ToNewIsland";
        public const string ToFriendsIsland = "ToFriendsIsland";
        public const string ToSky = "ToSky";
        public const string ToMap = "ToMap";
        public const string ToMapgold = "ToMapgold";
    }

    /// <summary>
    /// The view (Play or Island) that was current when Play last switched to Sky.
    /// </summary>
    [HideInInspector]
    public CameraStatus skyBackStatus;

    CameraStatus mStatus = CameraStatus.Play;
    public CameraStatus status
    {
        get { return mStatus; }
        // Setting the current value again does nothing: no event fires and previousStatus is
        // unchanged.
        set
        {
            if (value == mStatus)
            {
                return;
            }

            // On entering Island, the first entry captures the orbit used by twistDegrees. The
            // sentinel -1 in initialTwistDegrees marks that nothing has been captured yet.
            if(value == CameraStatus.Island)
            {
                EventCenter.Invoke("WheelActive", false);

                if(initialTwistDegrees == -1)
                {
                    // Orbit centre is the player's island, and the radius is measured in the XZ
                    // plane only. For example, an offset of (3, 2, 4) gives radius 5 and a start
                    // angle of atan2(4, 3), about 53 degrees.
                    twistCenter = Global.selfIsland.transform.position;
                    Vector3 worldRadius = transform.position - twistCenter;
                    twistRadius = new Vector2(worldRadius.x, worldRadius.z).magnitude;
                    mTwistDegrees = Mathf.Rad2Deg * Mathf.Atan2(worldRadius.z, worldRadius.x);
                    initialTwistDegrees = mTwistDegrees;
                    initialEulerAngles = transform.eulerAngles;
                    positionForIsland = transform.position;
                }

                // The animator is turned off a frame later so that twist and pinch, not the
                // animator, control the transform while in Island.
                StartCoroutine(EnableAnimator(false));
            }

            mPreviousStatus = mStatus;
            mStatus = value;
            // Broadcast after both fields are updated, so listeners can read previousStatus.
            EventCenter.Invoke("CameraStatus", mStatus);
            if (mStatus == CameraStatus.Island || mStatus == CameraStatus.Play)
            {
                moveEffect.Destroy();
            }
        }
    }
    CameraStatus mDestStatus = CameraStatus.Play;
    public CameraStatus destStatus
    {
        get { return mDestStatus; }
    }
    CameraStatus mPreviousStatus;
    public CameraStatus previousStatus
    {
        get { return mPreviousStatus; }
    }

    Animator animator;
    Shaker shaker;
    /// <summary>
    /// The animator starts frozen at speed 0, and its first state is saved so animatorEnabled can
    /// resume from it.
    /// </summary>
    void Awake()
    {
        animator = GetComponent<Animator>();
        shaker = GetComponent<Shaker>();
        animator.speed = 0;
        currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);

        // The offset from a focused point to the camera: 4.8 units back at 20 degrees and 1 unit
        // up. That gives roughly (-1.64, 1, -4.51).
        float length = 4.8f;
        float angle = 20f * Mathf.Deg2Rad;
        focusRelativPosition = new Vector3(-length * Mathf.Sin(angle), 1f, -length * Mathf.Cos(angle));

        cameraComponent = GetComponent<Camera>();
        loadingPage = gameObject.AddComponent<LoadingPage>();
        cloud = gameObject.AddComponent<CloudManage>();
        initialFieldOfView = cameraComponent.fieldOfView;

        Global.camera = this;
        // The Camera component starts disabled, and other code must turn it on through
        // cameraEnabled.
        cameraEnabled = false;
        moveEffect = new GameObjectProxy("Island/CameraMove");
    }

    AnimatorStateInfo currentStateInfo;
    GameObjectProxy moveEffect;
    public LoadingPage loadingPage;
    public CloudManage cloud = null;
    public bool cameraEnabled
    {
        get { return cameraComponent.enabled; }
        set { cameraComponent.enabled = value; }
    }

    public bool animatorEnabled
    {
        get { return animator.enabled; }
        // Disabling saves the current state and its normalized time. Enabling cross-fades with
        // zero duration back to that saved point, so the pose picks up where it stopped instead of
        // restarting.
        set
        {
            if (animatorEnabled == value)
            {
                return;
            }

            if (value)
            {
                animator.enabled = true;
                animator.CrossFade(currentStateInfo.shortNameHash, 0, 0, currentStateInfo.normalizedTime);
            }
            else
            {
                currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                animator.enabled = false;
            }
        }
    }

    /// <summary>
    /// Transform poses recorded each LateUpdate while following a target. FollowBack plays them in
    /// reverse.
    /// </summary>
    List<Vector3> followPositionMap = new List<Vector3>();
    List<Vector3> followeulerAnglesMap = new List<Vector3>();

    public void loadingProgress(float progress, ToMapType toMapType)
    {
        // Finding a new island shows its progress on the cloud overlay, and every other map load
        // uses the loading page.
        if (toMapType == ToMapType.FindNewIsland)
        {
            cloud.progress = progress;
        }
        else
        {
            loadingPage.progress = progress;
        }
    }

    public bool isPlayOrIsland
    {
        get
        {
            // Also true in the middle of a Play-to-Island or Island-to-Play transition, because
            // both ends count as the same pair of views.
            return status == CameraStatus.Play || status == CameraStatus.Island
                || (status == CameraStatus.ToPlay && previousStatus == CameraStatus.Island)
                || (status == CameraStatus.ToIsland && previousStatus == CameraStatus.Play);
        }
    }

    /// <summary>
    /// Waits one frame and then the end of the next frame before switching the animator. busy stays
    /// true meanwhile, so Play and other waiters hold off.
    /// </summary>
    public IEnumerator EnableAnimator(bool value)
    {
        busy = true;
        yield return 0;
        yield return new WaitForEndOfFrame();
        animatorEnabled = value;
        busy = false;
    }

    void LateUpdate()
    {
        // Poses are recorded every frame while a follow target is set and are cleared only by
        // FollowBack.
        if (followTarget != null)
        {
            followPositionMap.Add(transform.position);
            followeulerAnglesMap.Add(transform.eulerAngles);
        }

        // Touch gestures act only in the idle Island view: not while the game is busy, the camera
        // is easing back, or a focus is running.
        if ((status == CameraStatus.Island) && !Global.busy && !twistAndPinchBacking && focusCoroutine == null)
        {
            // Only half of each frame's pinch delta is applied. A pinch of 1.2 multiplies
            // pinchScale by 1.1, and the setter then clamps it.
            if (mPinchEnabled && LeanTouch.PinchScale != 1)
            {
                // Stamping the frame lets SwipeValidTest ignore swipes that come right after a
                // gesture.
                twistOrPinchFrameCount = Time.frameCount;
                pinchScale *= 1 + (LeanTouch.PinchScale - 1) * 0.5f;
            }

            if (mTwistEnabled && LeanTouch.TwistDegrees != 0)
            {
                twistOrPinchFrameCount = Time.frameCount;
                twistDegrees -= LeanTouch.TwistDegrees;
            }
        }
    }

    void OnDisable()
    {
        // Pairs with AddLitener. After the object is re-enabled, AddLitener must be called again
        // for swipes to be handled.
        LeanTouch.OnFingerSwipe -= OnFingerSwipe;
    }

    public void AddLitener()
    {
        LeanTouch.OnFingerSwipe += OnFingerSwipe;
    }

    public void OnFingerSwipe(LeanFinger finger)
    {
        // A swipe must pass both this camera's check and the newbie guide's check.
        if (!SwipeValidTest(finger) || !NewbieGuide.SwipeValidTest(finger))
        {
            return;
        }

        switch (finger.Direction)
        {
            case SwipeDirection.Left:
                // A left swipe moves Play to Island. In Island it instead sets a flag on
                // PearlController.
                if (status == CameraStatus.Play)
                {
                    StartCoroutine(Play(CameraStatus.Island));
                }
                else if (status == CameraStatus.Island)
                {
                    PearlController.goToPearl = true;
                }
                break;

            case SwipeDirection.Right:
                // A right swipe moves Island back to Play. In Mapgold it instead sets
                // PearlController's return flag.
                if (status == CameraStatus.Island)
                {
                    StartCoroutine(Play(CameraStatus.Play));
                }
                else if (status == CameraStatus.Mapgold)
                {
                    PearlController.backToIsland = true;
                }
                break;

            default:
                break;
        }
    }

    bool SwipeValidTest(LeanFinger finger)
    {
        if(!Global.busy)
        {
            if (status == CameraStatus.Island)
            {
                // In Island, a swipe within 5 frames of a twist or pinch, or during a focus,
                // counts as part of that gesture and is ignored.
                if (Time.frameCount - twistOrPinchFrameCount < 5
                    || focusCoroutine != null)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a transition to destStatus and completes only when status equals destStatus. The
    /// optional delay is waited after destStatus is recorded.
    /// </summary>
    public IEnumerator Play(CameraStatus destStatus, float delay = 0)
    {
        if (locked)
        {
            yield break;
        }

        // If the same destination is already requested, the call just waits for it to be reached
        // instead of firing the trigger twice. NewIsland is exempt and can be requested again.
        if (destStatus != CameraStatus.NewIsland && mDestStatus == destStatus)
        {
            while (status != destStatus)
            {
                yield return 0;
            }

            yield break;
        }
        mDestStatus = destStatus;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Waits until the previous transition has frozen the animator and no enable, disable or
        // shake is in progress.
        while (animator.speed != 0 || busy)
        {
            yield return 0;
        }

        // Leaving Island first waits for any focus to finish, then eases twist and pinch back to
        // the captured pose so the animator resumes from the expected place.
        if (status == CameraStatus.Island)
        {
            while (focusCoroutine != null)
            {
                yield return 0;
            }
            if (mTwistEnabled || mPinchEnabled)
            {
                yield return TwistAndPitchBack();
            }
        }

        // Sky is reached without an animated transition. The overlay is shown, the animator jumps
        // to the Sky state in one frame, and status is set directly, so the final wait ends at
        // once.
        if (destStatus == CameraStatus.Sky)
        {
            if (status == CameraStatus.Play || status == CameraStatus.Island)
            {
                skyBackStatus = status;
            }
            if (Global.isFindingNewIsland)
            {
                yield return cloud.Show();
            }
            else
            {
                yield return loadingPage.Show();
            }
            if (!animatorEnabled)
            {
                yield return new WaitForEndOfFrame();
                animatorEnabled = true;
            }
            animator.speed = 1;

            animator.SetTrigger(Parameters.Sky);
            yield return 0;

            status = destStatus;
            animator.speed = 0;
        }
        else
        {
            if (!animatorEnabled)
            {
                yield return EnableAnimator(true);
            }
            // Coming back from Sky also jumps straight to the target state and then hides
            // whichever overlay the Sky path showed. Only Island, Play and Map have a trigger
            // here, but status is still set to any destination.
            if (status == CameraStatus.Sky)
            {
                animator.speed = 1;
                if (destStatus == CameraStatus.Island)
                {
                    animator.SetTrigger(Parameters.Island);
                }
                else if (destStatus == CameraStatus.Play)
                {
                    animator.SetTrigger(Parameters.Play);
                }
                else if (destStatus == CameraStatus.Map)
                {
                    animator.SetTrigger(Parameters.Map);
                }
                yield return 0;
                status = destStatus;
                animator.speed = 0;
                if (Global.isFindingNewIsland)
                {
                    yield return cloud.Hide();
                }
                else
                {
                    yield return loadingPage.Hide();
                }

            }
            else
            {
                CameraStatus newStatus = CameraStatus.None;
                switch (destStatus)
                {
                    case CameraStatus.Play:
                        // The ToPlay trigger is fired only from Steal or Island. From other states
                        // the animator is left to continue on its own while status becomes ToPlay.
                        if (status == CameraStatus.Steal || status == CameraStatus.Island)
                        {
                            animator.SetTrigger(Parameters.ToPlay);
                        }
                        newStatus = CameraStatus.ToPlay;

                        EventCenter.Invoke("WheelActive", true);
                        break;

                    case CameraStatus.Island:
                        // From Mapgold no trigger is fired for Island, and only the transitional
                        // status is recorded.
                        if (status != CameraStatus.Mapgold)
                        {
                            animator.SetTrigger(Parameters.ToIsland);
                        }
                        newStatus = CameraStatus.ToIsland;
                        break;

                    case CameraStatus.Attack:
                        newStatus = CameraStatus.ToAttack;
                        animator.SetTrigger(Parameters.ToAttack);
                        break;

                    case CameraStatus.Steal:
                        newStatus = CameraStatus.ToSteal;
                        animator.SetTrigger(Parameters.ToSteal);
                        break;

                    case CameraStatus.StealSelected:
                        // The selected steal is driven by the StealIndex integer instead of a
                        // trigger. StealToPlay resets it to 0.
                        stealing = true;
                        newStatus = CameraStatus.ToStealSelected;
                        animator.SetInteger(Parameters.StealIndex, stealIndex);
                        break;

                    case CameraStatus.NewIsland:
                        if (status != CameraStatus.NewIsland)
                        {
                            animator.SetTrigger(Parameters.ToNewIsland);
                        }
                        newStatus = CameraStatus.NewIsland;
                        break;

                    case CameraStatus.FriendIsland:
                        animator.SetTrigger(Parameters.ToFriendsIsland);
                        newStatus = CameraStatus.ToFriendIsland;
                        break;
                    case CameraStatus.Mapgold:
                        animator.SetTrigger(Parameters.ToMapgold);
                        newStatus = CameraStatus.ToMapgold;
                        break;
                }

                // A destination without a case here leaves newStatus at None. The animator stays
                // frozen and an error is logged, and the wait below only ends if something else
                // sets status.
                if (newStatus != CameraStatus.None)
                {
                    // The transition sound is skipped when the current status is already
                    // NewIsland.
                    if(status != CameraStatus.NewIsland)
                    {
                        AudioPlayer.Play("Transition.mp3");
                    }
                    status = newStatus;
                    animator.speed = 1;
                }
                else
                {
                    Debug.LogError(string.Format("Invalid param. current: {0}  previour: {1} dest: {2}", status, previousStatus, destStatus));
                }
            }
        }

        // From here status is still a To... value. The wait ends when PauseAnimation or another
        // caller sets the final status.
        while (status != destStatus)
        {
            yield return 0;
        }
    }

    CameraStatus mPreviousPauseStatus;

    /// <summary>
    /// Ends a transition: it jumps to the final state for Play, Island or Map, stops the move
    /// effect, freezes the animator and sets status. A second call with the same value is ignored,
    /// except for NewIsland.
    /// </summary>
    public void PauseAnimation(CameraStatus value)
    {
        if (mPreviousPauseStatus == value && value != CameraStatus.NewIsland)
        {
            Debug.Log("Pause again.");
            return;
        }
        mPreviousPauseStatus = value;

        if (value == CameraStatus.Play)
        {
            animator.SetTrigger(Parameters.Play);
        }
        else if (value == CameraStatus.Island)
        {
            animator.SetTrigger(Parameters.Island);
        }
        else if (value == CameraStatus.Map)
        {
            animator.SetTrigger(Parameters.Map);
        }

        StopMovingEffect();
        animator.speed = 0;

        status = value;
    }

    public void StealToPlay()
    {
        stealing = false;
        animator.SetInteger(Parameters.StealIndex, 0);
    }

    int stealIndex = 0;
    public void SetStealIndex(int stealIndex)
    {
        // Stored one higher so that 0 can mean no selection, the value StealToPlay writes. For
        // example, index 2 is sent as 3.
        this.stealIndex = stealIndex + 1;
    }

    public void StealSeparateHead()
    {
        // While the newbie guide is active, the animation pauses for 1.5 seconds before the head
        // separates.
        if (Global.userData.guide != 0)
        {
            StartCoroutine(NewbieGuidePause());
        }
        else
        {
            EventCenter.Invoke("StealSeparateHead");
            AudioPlayer.Play(new AudioParms("FlyToOtherIsland.mp3").Delay(1.5f));
        }
    }

    IEnumerator NewbieGuidePause()
    {
        NewbieGuide.wheelAnimationPaused = true;
        animator.speed = 0;

        yield return new WaitForSeconds(1.5f);

        NewbieGuide.wheelAnimationPaused = false;
        animator.speed = 1;

        EventCenter.Invoke("StealSeparateHead");
        AudioPlayer.Play(new AudioParms("FlyToOtherIsland.mp3").Delay(1.5f));
    }

    public IEnumerator Shake(float duration)
    {
        busy = true;

        // The animator is turned off during the shake so it does not also drive the transform, and
        // it is turned back on only if it was on before.
        bool wasAnimatorEnabled = animatorEnabled;
        animatorEnabled = false;
        shaker.Shake();
        yield return new WaitForSeconds(duration);
        shaker.Stop();
        if (wasAnimatorEnabled)
        {
            yield return new WaitForEndOfFrame();
            animatorEnabled = true;
        }

        busy = false;
    }

    // Twist
    public bool focusing
    {
        get { return focusCoroutine != null; }
    }

    bool mLocked = false;
    public bool locked
    {
        get { return mLocked; }
        set { mLocked = value; }
    }

    bool mTwistEnabled = false;
    /// <summary>
    /// -1 marks that no orbit has been captured yet. The status setter fills in the twist values
    /// below on the first entry into Island.
    /// </summary>
    float initialTwistDegrees = -1;
    float mTwistDegrees = 0;
    /// <summary>
    /// A range of 180 or more lets the camera orbit freely with wrap-around, and a smaller range
    /// clamps the twist to that many degrees either side of the start.
    /// </summary>
    float twistDegreesRange = 180;
    Vector3 initialEulerAngles;

    float twistRadius;
    Vector3 twistCenter;
    /// <summary>
    /// The camera position when Island was first entered, and where FocusRoutine returns the
    /// camera.
    /// </summary>
    Vector3 positionForIsland;
    Vector3 focusRelativPosition;

    Coroutine focusCoroutine;
    Tweener focusTweener;

    bool mPinchEnabled = false;
    float mPinchScale = 1;
    float initialFieldOfView;

    int twistOrPinchFrameCount = 0;

    /// <summary>
    /// True while TwistAndPitchBack's tweens are running. It blocks new gestures and a second
    /// start.
    /// </summary>
    bool twistAndPinchBacking = false;

    const float twistBackMaxDuration = 1;
    const float maxPinchScale = 1.5f;
    const float minPinchScale = 0.75f;
    const float pinchBackMaxDuration = 0.5f;

    /// <summary>
    /// Tweens pinch back to 1 and twist back to its initial angle at the same time, each lasting in
    /// proportion to how far off it is. The coroutine ends when both tweens are complete.
    /// </summary>
    public IEnumerator TwistAndPitchBack()
    {
        if (twistAndPinchBacking || status != CameraStatus.Island)
        {
            yield break;
        }
        twistAndPinchBacking = true;

        float pinchDuration = 0;
        Tweener pinchTweener = null;
        if(pinchScale != 1)
        {
            float maxDuration = pinchBackMaxDuration;
            // perDuration = 0.5 / max(0.5, 0.25) = 1 second per unit of scale, so a fully zoomed
            // pinch of 1.5 takes 0.5 seconds and 0.75 takes 0.25 seconds.
            float perDuration = maxDuration / Mathf.Max(maxPinchScale - 1, 1 - minPinchScale);
            pinchDuration = Mathf.Abs(pinchScale - 1) * perDuration;
            pinchTweener =  HOTween.To(this, pinchDuration, "pinchScale", 1);
        }

        float twistDuration = 0;
        Tweener twistTweener = null;
        if (twistDegrees != initialTwistDegrees)
        {
            float maxDuration = twistBackMaxDuration;
            // One second per 180 degrees, so a twist that is 90 degrees off returns in 0.5
            // seconds.
            float perDuration = maxDuration / twistDegreesRange;

            twistDuration = Mathf.Abs(twistDegrees - initialTwistDegrees) * perDuration;
            twistTweener = HOTween.To(this, twistDuration, "twistDegrees", initialTwistDegrees);
        }

        while ((pinchTweener != null && !pinchTweener.isComplete)
            || (twistTweener != null && !twistTweener.isComplete))
        {
            yield return 0;
        }

        twistAndPinchBacking = false;
    }

    public float twistDegrees
    {
        get { return mTwistDegrees; }
        set
        {
            // With a free orbit the value is wrapped to within 180 degrees of the start. With
            // initial 30 and value 250, the offset 220 becomes 250 after the modulo, which is over
            // 180, so the result is -110, the same direction.
            if(twistDegreesRange >= 180)
            {
                if (value - initialTwistDegrees > 180 || value - initialTwistDegrees < -180)
                {
                    value = (value - initialTwistDegrees) % 360 + initialTwistDegrees;
                    if (value - initialTwistDegrees > 180)
                    {
                        value -= 360;
                    }
                    else if (value - initialTwistDegrees < -180)
                    {
                        value += 360;
                    }
                }
            }
            else
            {
                value = Mathf.Clamp(value, initialTwistDegrees - twistDegreesRange, initialTwistDegrees + twistDegreesRange);
            }

            if (mTwistDegrees == value)
            {
                return;
            }
            mTwistDegrees = value;

            // Only X and Z move along the orbit circle, and height is kept. The yaw turns opposite
            // to the angle change, so a 10 degree increase turns the camera -10 degrees about Y
            // and keeps it aimed at the centre.
            Vector3 newPosition = transform.position;
            newPosition.x = twistRadius * Mathf.Cos(Mathf.Deg2Rad * mTwistDegrees) + twistCenter.x;
            newPosition.z = twistRadius * Mathf.Sin(Mathf.Deg2Rad * mTwistDegrees) + twistCenter.z;

            transform.position = newPosition;
            transform.eulerAngles = initialEulerAngles + (initialTwistDegrees - mTwistDegrees) * Vector3.up;
        }
    }

    Transform followTarget;
    public void Follow(Transform target)
    {
        // The animator is disabled, which saves its state, before parenting so the camera moves
        // only with the target.
        animatorEnabled = false;
        followTarget = target;
        transform.SetParent(followTarget);
    }

    public void StopFollow()
    {
        StopMovingEffect();
        transform.SetParent(null);
        followTarget = null;
    }

    public IEnumerator FollowBack()
    {
        // The recorded poses are replayed newest first to retrace the path, and the lists are
        // emptied for the next follow. The animator is re-enabled only at the end of the frame
        // after the replay.
        Vector3[] positionMap = followPositionMap.ToArray();
        Vector3[] eulerAnglesMap = followeulerAnglesMap.ToArray();
        System.Array.Reverse(positionMap);
        System.Array.Reverse(eulerAnglesMap);
        followPositionMap.Clear();
        followeulerAnglesMap.Clear();

        MoveByMap mover = new MoveByMap(transform, positionMap, eulerAnglesMap, false);
        yield return mover;

        yield return new WaitForEndOfFrame();
        animatorEnabled = true;
    }

    Vector3 findNewIslandNearPos;
    Vector3 findNewIslandNearEulerAngles;

    /// <summary>
    /// Ignored outside Island. A focus already running is stopped and its tweens are killed,
    /// including any tween on the transform, before the new one starts.
    /// </summary>
    public void Focus(Vector3 position, float duration)
    {
        if (status != CameraStatus.Island)
        {
            return;
        }

        if (focusCoroutine != null)
        {
            StopCoroutine(focusCoroutine);
            focusCoroutine = null;
        }

        if (focusTweener != null)
        {
            focusTweener.Kill();
            focusTweener = null;
        }
        HOTween.Kill(transform);

        focusCoroutine = StartCoroutine(FocusRoutine(position, duration));
    }

    IEnumerator FocusRoutine(Vector3 position, float duration)
    {
        // Before moving, the twist and pinch must be fully back at their initial values, and the
        // ease-back is restarted whenever it is not running.
        while(pinchScale != 1 || twistDegrees != initialTwistDegrees)
        {
            if(!twistAndPinchBacking)
            {
                StartCoroutine(TwistAndPitchBack());
            }
            yield return 0;
        }

        // Moves at an average of 7.5 units per second, so a 15 unit trip takes 2 seconds.
        float averageSpeed = 30f / 4;
        Vector3 focusPosition = position + focusRelativPosition;
        float toDuration = 0;
        if (focusPosition != transform.position)
        {
            toDuration = Mathf.Abs((transform.position - focusPosition).magnitude / averageSpeed);
            focusTweener = HOTween.To(transform, toDuration, new TweenParms().Prop("position", focusPosition).Ease(EaseType.EaseInOutSine));
            while (!focusTweener.isComplete)
            {
                yield return 0;
            }
        }

        float backDuration = Mathf.Abs((positionForIsland - focusPosition).magnitude / averageSpeed);
        // The return trip is delayed so the camera stays at the focus point until duration has
        // passed since the move began. With duration 3 and a 2 second trip, it waits 1 second.
        focusTweener = HOTween.To(transform, backDuration, new TweenParms().Prop("position", positionForIsland).Delay(duration - toDuration).Ease(EaseType.EaseInOutSine));
        while (!focusTweener.isComplete)
        {
            yield return 0;
        }
        // Clearing focusCoroutine here is what releases gestures, swipes and Play, which all wait
        // on it.
        focusTweener = null;
        focusCoroutine = null;
    }

    /// <summary>
    /// Tweens the camera's position and rotation to fixed values over 0.5 seconds.
    /// </summary>
    public IEnumerator BackToIslandFromNewIslandPos()
    {
        findNewIslandNearPos = new Vector3(1.63f, -0.3f, 4.49f);
        findNewIslandNearEulerAngles = new Vector3(15, 20, 0);
        yield return HOTween.To(transform, 0.5f, new TweenParms().Prop("position", findNewIslandNearPos).Prop("eulerAngles", findNewIslandNearEulerAngles)).WaitForCompletion();
    }

    public float pinchScale
    {
        get { return mPinchScale; }
        set
        {
            // Clamped to 0.75 to 1.5, and field of view is the initial value divided by the scale.
            // With an initial 60, a scale of 1.5 gives 40 and 0.75 gives 80.
            value = Mathf.Clamp(value, minPinchScale, maxPinchScale);

            if (mPinchScale == value)
            {
                return;
            }
            mPinchScale = value;
            cameraComponent.fieldOfView = initialFieldOfView / mPinchScale;
        }
    }

    public void PlayMovingEffect()
    {
        moveEffect.SetActive(true);
    }

    void StopMovingEffect()
    {
        moveEffect.SetActive(false);
    }

    /// <summary>
    /// Jumps the animator straight to the Island state, freezes it after one frame, and sets both
    /// destStatus and status to Island so a later Play(Island) returns at once.
    /// </summary>
    public IEnumerator InitCameraForNewbieGuide()
    {
        animator.enabled = true;
        animator.Play(Parameters.Island);
        yield return 0;
        animator.speed = 0;
        mDestStatus = CameraStatus.Island;
        status = CameraStatus.Island;
    }
}
