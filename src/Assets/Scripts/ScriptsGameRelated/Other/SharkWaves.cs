/*
 * Plays an occasional shark animation around the object found at /SelfIsland. init loads the
 * prefab once and caches three nested transforms in static fields: the Container, its Circle, and
 * the shark model under Circle. show and reset use those fields, so _init must finish before a
 * camera event can start a run. When a CameraStatus event reports the island view during daytime
 * hours, a one-in-eight roll starts show, which picks one of six paths from two random numbers and
 * plays it as nested OnComplete callbacks. The static isAni flag blocks overlapping runs, and
 * every path ends by clearing it and hiding the Container.
 */
using UnityEngine;
using System.Collections;
using System;
using Holoville.HOTween;

public class SharkWaves : MonoBehaviour
{
    /// <summary>
    /// The one loaded instance; _init loads only while this is null, so later init calls reuse it.
    /// </summary>
    private static SharkWaves mInstance;
    /// <summary>
    /// True from the start of show until the last tween of the chosen path completes; it is static,
    /// so it is shared by every instance.
    /// </summary>
    private static bool isAni = false;
    /// <summary>
    /// Offset of Circle from Container, picked in show from case1 and case2; the shark sits the
    /// same distance the other way from Circle, so turning Circle swings the shark on a circle of
    /// this radius.
    /// </summary>
    private float circleRadius;
    private static int randomNum;
    private static Transform go;
    private static Transform circle;
    private static Transform child;

    /// <summary>
    /// Range for the starting orbit radius; the float overload of Random.Range can return either
    /// end.
    /// </summary>
    [SerializeField] private float MinIslandR = 3.1f;
    public float MaxIslandR = 3.2f;   
    /// <summary>
    /// Range in degrees for the starting orbit angle; the int overload of Random.Range excludes the
    /// upper end, so the defaults give 70 to 99.
    /// </summary>
    public int MaxAriseAngle = 100;
    public int MinAriseAngle = 70;
    public float timeArise = 3.5f;  
    public float timeOneRound = 9;

    /// <summary>
    /// End angle of the first orbit: angleDR when case1 is 1, angleDL when case1 is 2.
    /// </summary>
    public int angleDR = -260;
    public int angleDL = 431;
    public float timeDownRight = 1.5f;
    public float timeDownLeft = 7;
    /// <summary>
    /// Degrees the orbit moves on in the second leg: with defaults the right path targets 360 - 260
    /// - 50 = 50 and the left path 431 - 360 + 70 = 141.
    /// </summary>
    public int angleDRchange = 50;
    public int angleDLchange = 70;
    /// <summary>
    /// Orbit radius the Container moves to during the second leg, one per direction.
    /// </summary>
    public float DRradius = 3.5f;
    public float DLradius = 6.5f;

    /// <summary>
    /// Radii, durations and z distances for the six case1/case2 paths; the suffixes do not match
    /// the branches one to one (smallRadiusCase1 serves case2 1 and also case1 1 with case2 2), so
    /// check show for which path reads which field.
    /// </summary>
    public float smallRadiusCase1 = 0.3f;
    public float smallRadiusCase1_3 = 4;
    public float smallRadiusCase2_2 = 1;
    public float smallRadiusCase2_3 = 3;
    public float timeCase1 = 3;
    public float timeCase1_2 = 4;
    public float timeCase1_3 = 6;
    public float PositionCase1_1 = 3.3f;
    public float PositionCase1_2 = 13;
    public float PositionCase1_3 = 8; 
    public float timeCase2 = 4;
    public float timeCase2_2 = 5;
    public float timeCase2_3 = 10;
    public float PositionCase2_1 = 4;
    public float PositionCase2_2 = 10;
    private static GameObject shark = null;

    /// <summary>
    /// Hands _init to CoroutineProxy.Start so a static caller can start the async load.
    /// </summary>
    public static void init()
    {
        CoroutineProxy.Start(_init());
    }

    public static IEnumerator _init()
    {
        // Only the first call loads; later calls finish at once.
        if (mInstance == null)
        {
            var request = Resources.LoadAsync<GameObject>("Prefabs/NewIslandEffect/Sharkwaves/SharkWave");
            // Waits for the async load to complete before its asset is read.
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<SharkWaves>();
            shark = mInstance.gameObject;
            // Passing false keeps the prefab's local position, rotation and scale relative to
            // SelfIsland instead of its world pose.
            shark.transform.SetParent(GameObject.Find("/SelfIsland").transform, false);
            // FindChild looks only at direct children, so the prefab must keep Container under its
            // root, Circle under Container and Shark_Ani_001 under Circle.
            go = shark.transform.FindChild("Container");
            circle = go.FindChild("Circle").GetComponent<Transform>();
            child = circle.FindChild("Shark_Ani_001").GetComponent<Transform>();
            go.gameObject.SetActive(false);
        }
    }
    void OnEnable()
    {
        // Listening only while enabled; OnDisable removes the same handler.
        EventCenter.AddListener("CameraStatus", OnCameraChanged);
    }
    void OnDisable()
    {
        EventCenter.RemoveListener("CameraStatus", OnCameraChanged);
    }
    /// <summary>
    /// Ignores args and reads camera state from Global. Skips while Global.userData.guide is above
    /// zero or a run is active; otherwise, with the island camera status and a local hour from 6 to
    /// 19, starts show with chance 1 in 8, since Random.Range(0, 8) returns 0 to 7.
    /// </summary>
    void OnCameraChanged(object args)
    {
        if (Global.userData.guide > 0)
        {
            return;
        }
        if (isAni == false)
        {
            if (Global.camera.status == CameraStatus.Island)
            {

                int date = DateTime.Now.Hour;
                if (date > 5 && date < 20)
                {
                    randomNum = UnityEngine.Random.Range(0, 8);
                    if (randomNum == 0)
                    {
                        StartCoroutine(show());
                    }
                }
            }
        }

    }
    /// <summary>
    /// Returns at once during a run; otherwise resets rotations, waits, shows and grows the
    /// Container, places it and runs the first orbit. Every later leg starts from an OnComplete
    /// callback, and the closures share rotate, R and circleRadius, so a value changed in one
    /// callback is what the following ones see.
    /// </summary>
    IEnumerator show()
    {
        if (isAni == true)
        {
            yield break;
        }
        reset();
        isAni = true;
        // Int overload, so the delay is a whole 2 to 7 seconds.
        yield return new WaitForSeconds(UnityEngine.Random.Range(2, 8));
        // Turning it off and on makes Unity disable and re-enable its components, so anything that
        // starts on enable plays again.
        go.gameObject.SetActive(false);
        go.gameObject.SetActive(true);
        // Grows from zero to full size over timeArise seconds, running alongside the first orbit.
        go.localScale = Vector3.zero;
        HOTween.To(go, timeArise, new TweenParms().Prop("localScale", Vector3.one));
        // case1 is 1 or 2 and picks the direction (angleDR or angleDL); case2 is 1, 2 or 3 and
        // picks the follow-up, giving six paths.
        int case1 = UnityEngine.Random.Range(1, 3);
        int case2 = UnityEngine.Random.Range(1, 4);
        float radius = UnityEngine.Random.Range(MinIslandR, MaxIslandR);
        int angles = UnityEngine.Random.Range(MinAriseAngle, MaxAriseAngle);
        // Container's start offset: radius along local x at a fixed height of -0.8, so turning its
        // parent about y swings it around the parent's origin.
        Vector3 R = new Vector3(radius, -0.8f, 0);
        Vector3 rotate = new Vector3(0, angles, 0);
        // With defaults, case2 1 gives ±0.3 with the sign from case1, case2 2 gives 0.3 or
        // smallRadiusCase2_2 (1), and case2 3 gives smallRadiusCase1_3 (4) or smallRadiusCase2_3
        // (3).
        if (case2 == 1)
        {
            if (case1 == 2)
            {
                circleRadius = -smallRadiusCase1;
            }
            else
            {
                circleRadius = smallRadiusCase1;
            }
        }

        if (case2 == 2)
        {
            if (case1 == 1)
            {
                circleRadius = smallRadiusCase1;
            }
            if (case1 == 2)
            {
                circleRadius = smallRadiusCase2_2;
            }
        }
        if (case2 == 3)
        {
            if (case1 == 1)
            {
                circleRadius = smallRadiusCase1_3;
            }
            if (case1 == 2)
            {
                circleRadius = smallRadiusCase2_3;
            }
        }
        go.localPosition = R;
        Transform parent = go.parent;
        // Circle and the shark get opposite x offsets so the shark starts at Container's origin,
        // circleRadius from Circle's pivot; for case1 1 with case2 3 the signs swap.
        if (case1 == 1)
        {
            if (case2 == 1 || case2 == 2)
            {
                circle.localPosition = new Vector3(circleRadius, 0, 0);
                child.localPosition = new Vector3(-circleRadius, 0, 0);
            }
            else
            {
                circle.localPosition = new Vector3(-circleRadius, 0, 0);
                child.localPosition = new Vector3(circleRadius, 0, 0);
            }
        }
        else
        {
            circle.localPosition = new Vector3(circleRadius, 0, 0);
            child.localPosition = new Vector3(-circleRadius, 0, 0);
        }
        // parent is Container's parent, the instance root; this y angle is the starting point on
        // the orbit.
        parent.localEulerAngles = rotate;

        if (case1 == 1)
        {
            rotate.y = angleDR;
            radius = DRradius;
        }
        else
        {
            rotate.y = angleDL;
            radius = DLradius;
            // For the left path Container faces the other way: from reset's zero it reads back as
            // 180, and the tween to 180 - angleDLchange later turns it back by angleDLchange.
            go.localEulerAngles -= new Vector3(0, 180, 0);
        }

        // R now holds the second-leg radius (3.5 right, 6.5 left by default); radius keeps that
        // value, so later offsets such as radius + 3 count from it.
        R = new Vector3(radius, -0.8f, 0);
        HOTween.To(parent, timeOneRound, new TweenParms().Prop("localEulerAngles", rotate).Ease(EaseType.EaseInOutSine).OnComplete(() =>
        {
            if (case1 == 1) //downRight
            {
                // Unity reads the -260 end back as 100, so this leg turns parent from 100 to 50,
                // back by angleDRchange, while Container turns by the same amount and moves to
                // DRradius over timeDownRight.
                rotate.y = 360 + angleDR - angleDRchange;
                HOTween.To(parent, timeDownRight, new TweenParms().Prop("localEulerAngles", rotate).Ease(EaseType.Linear));
                HOTween.To(go, timeDownRight, new TweenParms().Prop("localEulerAngles", new Vector3(0, angleDRchange)).Ease(EaseType.Linear));
                HOTween.To(go, timeDownRight, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInOutBack).OnComplete(() =>
                {
                    // Right path, case2 1: Circle half-turns, slides 3.3 back in z, Container
                    // drifts out by 0.17 and then 0.6, Circle spins to 400, and the shark swims to
                    // z 8 before dipping to y -0.5 at z 10.
                    if (case2 == 1)
                    {
                        HOTween.To(circle, 1, new TweenParms().Prop("localEulerAngles", new Vector3(0, 180, 0)).Ease(EaseType.Linear).OnComplete(() =>
                            {
                                HOTween.To(circle, timeCase1, new TweenParms().Prop("localPosition", new Vector3(circleRadius, 0, -PositionCase1_1)).Ease(EaseType.EaseInOutSine).OnComplete(() =>
                      {
                          R = new Vector3(radius + 0.17f, -0.8f, 0);
                          HOTween.To(go, 2.5f, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInOutBack).OnComplete(() =>
                            {
                                R = new Vector3(radius + 0.6f, -0.8f, 0);
                                HOTween.To(go, 2, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInBack));
                                HOTween.To(circle, 2, new TweenParms().Prop("localEulerAngles", new Vector3(0, 400, 0)).Ease(EaseType.EaseInOutQuart).OnComplete(() =>
                          {
                              HOTween.To(circle, 2.5f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 75, 0)).Ease(EaseType.EaseOutSine));
                              HOTween.To(child, 8, new TweenParms().Prop("localPosition", new Vector3(circleRadius, 0, 8)).Ease(EaseType.Linear).OnComplete(() =>
                                {
                                    HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(circleRadius, -0.5f, 10)).Ease(EaseType.Linear).OnComplete(() =>
                                        {
                                            // End of the path: frees isAni for the next camera
                                            // event and hides Container.
                                            isAni = false;
                                            go.gameObject.SetActive(false);
                                        }));
                                }));
                          }));
                            }));
                      }));
                            }));
                    }
                    // Right path, case2 2: Container moves out 0.3 over timeCase1_2 / 1.5 (about
                    // 2.67 s by default) while the shark swims to z 13 / 4 = 3.25, then to 13,
                    // then dips at 15.
                    if (case2 == 2)
                    {
                        HOTween.To(circle, 1, new TweenParms().Prop("localEulerAngles", new Vector3(0, 180, 0)).Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                        {
                            R = new Vector3(radius + 0.3f, -0.8f, 0);
                            HOTween.To(go, timeCase1_2 / 1.5f, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInBounce));
                            HOTween.To(child, timeCase1_2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, PositionCase1_2 / 4)).Ease(EaseType.EaseInOutSine).OnComplete(() =>
                            {
                                HOTween.To(child, timeCase1_2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, PositionCase1_2)).Ease(EaseType.EaseInOutSine).OnComplete(() =>
                                {
                                    HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, -0.5f, PositionCase1_2 + 2)).Ease(EaseType.Linear).OnComplete(() =>
                                    {
                                        isAni = false;
                                        go.gameObject.SetActive(false);
                                    }));
                                }));
                            }));
                        }));
                    }
                    // Right path, case2 3: rotate.y is still 50 here, so subtracting 60 sends
                    // parent on to -10 over timeCase1_3 while the shark turns and swims out to z
                    // 15, then dips at 17.
                    if (case2 == 3)
                    {
                        HOTween.To(circle, timeCase1, new TweenParms().Prop("localEulerAngles", new Vector3(0, -120, 0)).Ease(EaseType.Linear).OnComplete(() =>
                        {

                            rotate.y -= 60;
                            R = new Vector3(radius + 3, -0.8f, 0);
                            HOTween.To(parent, timeCase1_3, new TweenParms().Prop("localEulerAngles", rotate).Ease(EaseType.Linear));
                            HOTween.To(child, timeCase1_3 + 2, new TweenParms().Prop("localEulerAngles", new Vector3(0, -65, 0)).Ease(EaseType.Linear));
                            HOTween.To(child, timeCase1_3 + 3, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, 15)).Ease(EaseType.Linear).OnComplete(() =>
                                 {
                                     HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, -0.5f, 17)).OnComplete(() =>
                                     {
                                         isAni = false;
                                         go.gameObject.SetActive(false);
                                     }));
                                 }));
                        }));
                    }
                }));
            }

            if (case1 == 2) //downLeft
            {
                // The 431 end reads back as 71, so parent turns from 71 to 431 - 360 + 70 = 141,
                // on by angleDLchange, over timeDownLeft.
                rotate.y = angleDL - 360 + angleDLchange;
                HOTween.To(parent, timeDownLeft, new TweenParms().Prop("localEulerAngles", rotate).Ease(EaseType.EaseInOutBack).OnComplete(() =>
                {
                    // Left path, case2 1: Container moves out 0.5 while Circle turns to -70 and
                    // shifts 0.8 back; the shark steps to z 1, then after short delays to 4 while
                    // Circle turns to 250, and dips at z 6.
                    if (case2 == 1)
                    {
                        R = new Vector3(radius + 0.5f, -0.8f, 0);
                        HOTween.To(circle, 1.6f, new TweenParms().Prop("localEulerAngles", new Vector3(0, -70f)));
                        HOTween.To(go, 2, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseOutBack).OnComplete(() =>
                          {
                              HOTween.To(circle, 2, new TweenParms().Prop("localPosition", new Vector3(circleRadius, 0, -0.8f)).Ease(EaseType.EaseInOutCubic));
                              HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, 1)).Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                              {
                                  HOTween.To(circle, 1.8f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 250, 0)).Delay(0.8f).Ease(EaseType.Linear));
                                  HOTween.To(child, 1.9f, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, 4)).Delay(0.9f).Ease(EaseType.EaseInOutSine).OnComplete(() =>
                                  {
                                      HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, -0.5f, 6)).Ease(EaseType.EaseInOutSine).OnComplete(() =>
                                      {
                                          isAni = false;
                                          go.gameObject.SetActive(false);
                                      }));
                                  }));
                              }));
                          }));

                    }
                    // Left path, case2 2: after Circle turns to 205, Container moves out 0.5 and
                    // then to radius + 3, while the shark, delayed 1.5 s, swims to z 10 and dips
                    // at 12; only the shark chain ends the run.
                    if (case2 == 2)
                    {
                        HOTween.To(circle, timeCase2, new TweenParms().Prop("localEulerAngles", new Vector3(0, 205)).Ease(EaseType.Linear).OnComplete(() =>
                        {
                            R = new Vector3(radius + 0.5f, -0.8f, 0);
                            HOTween.To(go, 2, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInBack).OnComplete(() =>
                            { 
                                R = new Vector3(radius + 3, -0.8f, 0);
                                HOTween.To(go, timeCase2_2, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInOutBack));
                            }));
                            HOTween.To(child, timeCase2_2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, PositionCase2_2)).Delay(1.5f).Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                            {
                                HOTween.To(child, 2, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, -0.5f, PositionCase2_2 + 2)).Ease(EaseType.Linear).OnComplete(() =>
                                {
                                    isAni = false;
                                    go.gameObject.SetActive(false);
                                }));
                            }));
                        }));
                    }
                    // Left path, case2 3: rotate.y goes from 141 to 161 so parent keeps turning
                    // over timeCase2_3; Container moves out to radius + 3 while the shark swims to
                    // z 8 in about 6.67 s, waits 3 s, reaches 23 and dips at 25.
                    if (case2 == 3)
                    {
                        HOTween.To(circle, timeCase2, new TweenParms().Prop("localEulerAngles", new Vector3(0, 150)).Ease(EaseType.Linear).OnComplete(() =>
                        {
                            rotate.y += 20;
                            R = new Vector3(radius + 3, -0.8f, 0);
                            HOTween.To(parent, timeCase2_3, new TweenParms().Prop("localEulerAngles", rotate).Ease(EaseType.Linear));
                            HOTween.To(go, timeCase2_3 / 1.5f, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInBack));
                            HOTween.To(child, timeCase2_3 / 1.5f, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, 8)).Ease(EaseType.Linear).OnComplete(() =>
                            {
                                HOTween.To(child, timeCase2_3 / 3, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, 0, 23)).Delay(3).Ease(EaseType.Linear).OnComplete(() =>
                                {
                                    HOTween.To(child, 1, new TweenParms().Prop("localPosition", new Vector3(-circleRadius, -0.5f, 25)).OnComplete(() =>
                                    {
                                        isAni = false;
                                        go.gameObject.SetActive(false);
                                    }));
                                }));
                            }));
                        }));
                    }
                }));
                // Starts alongside the parent turn: Container turns from 180 to 110 and moves to
                // DLradius, which R still holds at this point.
                HOTween.To(go, timeDownLeft, new TweenParms().Prop("localEulerAngles", new Vector3(0, (180 - angleDLchange))).Ease(EaseType.Linear));
                HOTween.To(go, timeDownLeft, new TweenParms().Prop("localPosition", R).Ease(EaseType.EaseInQuad));
            }
        }));
    }
    /// <summary>
    /// Clears rotations only; show sets positions and scale after calling this. It uses the static
    /// transforms, so _init must have run.
    /// </summary>
    static void reset()
    {
        go.localEulerAngles = Vector3.zero;
        circle.localEulerAngles = Vector3.zero;
        child.localEulerAngles = Vector3.zero;
    }
}
