/*
 * Animates the decorative effects on one shop row each frame while the row is in its visible
 * window. The money row gets coin particles, the tongjiling item gets wanted particles, and the
 * tili row gets rising pop images. Update works out visibility from ancestor offsets, then calls
 * one routine chosen by type; the counters x and t pace the bursts and OnEnable resets them. Pop
 * images come from a pool that is built on first use and are tracked in five parallel lists:
 * CreatePop and popAni append to them, and tili drains them after two seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Holoville.HOTween;
using LitJson;

/// <summary>
/// 商店道具Info
/// </summary>
public class ShopPropEffect : MonoBehaviour
{
    /// <summary>
    /// Row position in the list. It sets the visibility window, which coin child is shown and the
    /// pop layout used by CreatePop; at -1 no pops are created.
    /// </summary>
    [HideInInspector]
    public int shopIndex = -1;
    [HideInInspector]
    public string type = string.Empty;
    [HideInInspector]
    public string subtypeItem = string.Empty;

    public GameObject pop;
    public GameObject wantedParticle;
    public GameObject starParticle;
    public GameObject coinParticle;

    private ObjectPool objPool;
    private float width;
    private Vector3 pos;
    private Vector3 pos2;
    private float hight;
    private float scale;
    /// <summary>
    /// Row height, in the same units as the ancestor offsets that Update compares against.
    /// </summary>
    private float eachSpace = 130;

    /// <summary>
    /// t paces the 200-frame cycle and x the 10-frame spawn step inside it; duration counts the
    /// frames of the current burst while play is true.
    /// </summary>
    private int x=0;
    private int t = 0;
    private int duration = 0;
    private bool play = false;

    /// <summary>
    /// Parallel lists with one entry per live pop; index i means the same pop in every list, so
    /// each add or removal must touch all five together.
    /// </summary>
    List<float> startTime = new List<float>();
    List<Transform> objs = new List<Transform>();
    List<Vector3> startPos = new List<Vector3>();
    List<float> uplength = new List<float>();
    List<float> scales = new List<float>();

    /// <summary>
    /// Curve control points: the first pair shapes the growth over the first 15% of a pop's life,
    /// the second pair the shrink, and the last pair the rise.
    /// </summary>
    static Vector2 scale_1_1 = new Vector2(0.15f, 1);
    static Vector2 scale_1_2 = new Vector2(0.85f, 1);
    static Vector2 scale_2_1 = new Vector2(0.1f, 0);
    static Vector2 scale_2_2 = new Vector2(0.67f, 0);
    static Vector2 pos_1_1 = new Vector2(0.33f, 0.33f);
    static Vector2 pos_1_2 = new Vector2(0.66f, 0.66f);

    private Sequence scaleSequence;
    private Tweener position;

    void OnEnable()
    {
        x = 0;
        t = 0;
        duration = 0;
        wantedParticle.gameObject.SetActive(false);
        coinParticle.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (objPool != null)
        {
            objPool.Destroy();
            objPool = null;
        }
    }

    void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            bool inView = false;
            // The row counts as visible only when both tests pass. With shopIndex 2 and a
            // container height of 400, the offset must be below 2*130+30 = 290, and 3*130 - 400 -
            // offset < 30 requires it to be above -40.
            if (this.transform.parent.parent.parent.transform.localPosition.y < shopIndex * eachSpace + 30)
            {
                if (eachSpace * (shopIndex + 1) - this.transform.parent.parent.parent.parent.parent.GetComponent<RectTransform>().sizeDelta.y - this.transform.parent.parent.parent.transform.localPosition.y < 30)
                {
                    inView = true;
                    starParticle.gameObject.SetActive(true);
                    if (type == "money")
                    {
                        money();
                    }
                    if (type == "item" && subtypeItem == "tongjiling")
                    {
                        tongjiling();
                    }
                }

            }
            // Particles turn off whenever the row leaves the window, but the tili pops below keep
            // animating whether or not the row is visible.
            if (!inView)
            {
                coinParticle.gameObject.SetActive(false);
                starParticle.gameObject.SetActive(false);
                wantedParticle.gameObject.SetActive(false);
            }
            if (type == "tili")
            {
                tili();
            }
            else
            {
                // Any other type returns leftover pops to the pool, so changing the type clears
                // them.
                RecycleTiliPop();
            }
        }
    }

    void RecycleTiliPop()
    {
        // objPool is already set whenever objs has entries, because only CreatePop adds to objs
        // and it builds the pool first.
        if (objs.Count > 0)
        {
            for (int i = 0; i < objs.Count; i++)
            {
                objPool.Recycle(objs[i].gameObject);
            }
            startTime.Clear();
            startPos.Clear();
            uplength.Clear();
            scales.Clear();
            objs.Clear();
        }
    }

    void tili()
    {

        x++;
        t++;

        // Cycle example: t=1 starts a burst, duration reaches 50 at t=50 and ends it, and t=201
        // starts the next one. Pops spawn at x=10, 20, 30 and 40, so four per 200 frames.
        if (t % 200 == 1)
        {
            play = true;
        }

        if (play)
        {
            duration++;
        }

        // While play is false, duration stays 0 and this branch only restates the idle state.
        if (duration % 50 == 0)
        {
            play = false;
            duration = 0;
        }

        if (x % 10 == 0 && shopIndex != -1)
        {

            if (play == true)
            {
                CreatePop(shopIndex);
            }
        }

        if (startTime.Count > 0)
        {
            // Spawning is counted in frames, but a pop's life runs on Time.time over two seconds.
            // At 1 second the progress is 0.5, which is past 0.15, so the shrink curve is read at
            // (0.5-0.15)/0.85 ≈ 0.41.
            for (int i = 0; i < startTime.Count; i++)
            {
                float pointValue = 0;
                float timeValue = Time.time - startTime[i];
                if (timeValue <= 2)
                {
                    pointValue = timeValue / 2;
                    if (pointValue <= scale_1_1.x)
                    {
                        objs[i].localScale = Vector3.one * 0.6f * scales[i] * Bezier.GetPoint(Vector3.zero, scale_1_1, scale_1_2, Vector3.one, pointValue / scale_1_1.x).y;
                    }
                    else
                    {
                        objs[i].localScale = Vector3.one * 0.6f * scales[i] * (1 - Bezier.GetPoint(Vector3.zero, scale_2_1, scale_2_2, Vector3.one, (pointValue - scale_1_1.x) / (1 - scale_1_1.x)).y);
                    }
                    objs[i].localPosition = startPos[i] + Vector3.up * uplength[i] * Bezier.GetPoint(Vector3.zero, pos_1_1, pos_1_2, Vector3.one, pointValue).y;
                }
                else
                {
                    // Expired pops go back to the pool; i-- keeps the loop on the entry that slid
                    // into this slot.
                    objPool.Recycle(objs[i].gameObject);
                    startTime.RemoveAt(i);
                    startPos.RemoveAt(i);
                    uplength.RemoveAt(i);
                    scales.RemoveAt(i);
                    objs.RemoveAt(i);
                    i--;
                }
            }
        }


    }

    void money()
    {
        t++;
        // Every 200 calls the coin effect is switched off and on so that it starts again.
        if (t % 200 == 1)
        {
            coinParticle.gameObject.SetActive(false);
            coinParticle.gameObject.SetActive(true);
        }
        // Only the child whose index equals shopIndex stays active, so coinParticle needs at least
        // six children, and rows past 5 show none.
        for (int i = 0; i < 6; i++)
        {
            coinParticle.transform.GetChild(i).gameObject.SetActive(shopIndex == i);
        }
    }

    void tongjiling()
    {
        t++;
        if (t % 200 == 1)
        {
            wantedParticle.gameObject.SetActive(false);
            wantedParticle.gameObject.SetActive(true);
        }
    }

    void CreatePop(int index)
    {
        // The pool is built on the first pop and released in OnDestroy.
        if (objPool == null)
        {
            objPool = new ObjectPool(pop, 15, false, true);
        }
        GameObject g = objPool.Retrive();
        g.transform.SetParent(this.transform, false);

        pos2 = Vector3.zero;
        // width is the horizontal jitter range, pos the anchor, hight the rise factor and scale
        // the peak size. Indices outside 0..5 keep the values from the previous call.
        switch (index)
        {
            case 0:
                width = 11;
                pos = new Vector3(0, -48, 0);
                hight = 1.5f;
                scale = 1;
                break;
            case 1:
                width = 5;
                pos = new Vector3(21, -43, 0);
                pos2 = new Vector3(-21, -43, 0);
                hight = 1.5f;
                scale = 1;
                break;
            case 2:
                width = 8;
                pos = new Vector3(28, -48, 0);
                hight = 1.2f;
                scale = 1;
                break;
            case 3:
                width = 30;
                pos = new Vector3(0, -47, 0);
                hight = 1.3f;
                scale = 1.5f;
                break;
            case 4:
            case 5:
                width = 70;
                pos = new Vector3(0, -52, 0);
                hight = 1;
                scale = 1.5f;
                break;
            default: break;
        }
        // Only row 1 sets pos2, so only it picks one of two anchors at random; Range(0,2) returns
        // 0 or 1. For example, row 3 spawns at y -47 with x anywhere from -30 to 30.
        Vector3 temp = (pos2 == Vector3.zero ? pos : (UnityEngine.Random.Range(0, 2) == 1 ? pos : pos2)) + Vector3.right * UnityEngine.Random.Range(-width, width);
        g.GetComponent<Image>().SetNativeSize();
        // Zero scale keeps the pop invisible until tili sets its first animated scale.
        g.transform.localScale = Vector3.zero;
        g.transform.localPosition = temp;
        g.gameObject.SetActive(true);
        popAni(g.transform,temp,hight,scale);
    }

    void popAni(Transform trans, Vector3 dest, float high, float scal)
    {
        startTime.Add(Time.time);
        objs.Add(trans);
        startPos.Add(dest);
        // The rise distance is hight times 30, so row 0's 1.5 lifts a pop 45 units.
        uplength.Add(high * 30);
        scales.Add(scal);
    }

}
