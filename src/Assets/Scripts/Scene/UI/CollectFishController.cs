/*
 * Accrues fish for collection over time: a once-per-second coroutine counts recoverTime down and
 * adds to fishCollect each time an indicatorTime interval elapses, catching up on several
 * intervals after a long gap. Each change to fishCollect switches the collect indicator against
 * MinCollectCount, and each tick refreshes the count label. Setting Working to false stops the
 * coroutine held in CalculationCoroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CollectFishController : MonoBehaviour
{
    public static CollectFishController instance;

    private int mFishCount;

    public int fishCount
    {
        get
        {
            return mFishCount;
        }
        set
        {
            mFishCount = value;
        }
    }

    private int mFishCollect;

    public int fishCollect
    {
        get
        {
            return mFishCollect;
        }
        set
        {
            mFishCollect = value;
            // Any assignment switches the collect UI, including the ++ and += in Calculation.
            if (mFishCollect < MinCollectCount)
            {
                Collect_UIShow(false);
            }
            else
            {
                Collect_UIShow(true);
            }
        }
    }

    private float mIndicatorTime;

    public float indicatorTime
    {
        get
        {
            return mIndicatorTime;
        }
        set
        {
            mIndicatorTime = value;
        }
    }

    private float mRecoverTime;

    public float recoverTime
    {
        get
        {
            return mRecoverTime;
        }
        set
        {
            mRecoverTime = value;
        }
    }

    private float time = 1;

    private Text fishCountText
    {
        get
        {
            if (MapManager.Instance.uiMap == null)
            {
                return null;
            }
            // Child 1 of the FishCollect object holds the count label; null is returned while the
            // map UI is absent, so callers skip the update.
            var text = MapManager.Instance.uiMap.FishCollect.transform.GetChild(1).GetComponent<Text>();
            return text;
        }
    }

    private bool mWorking;

    public bool Working
    {
        get { return mWorking; }
        set
        {
            if (!value)
            {
                CoroutineProxy.Stop(CalculationCoroutine);
            }

            mWorking = value;
        }
    }

    public bool Collecting;

    public Coroutine CalculationCoroutine;

    void Awake()
    {
        instance = this;
    }

    public IEnumerator StartCalculation()
    {
        // A second call while the loop is running exits at once, so only one loop ticks.
        if (Working) yield break;
        Working = true;

        while (Working)
        {
            Calculation();
            yield return new WaitForSeconds(time);
        }
    }

    void Calculation()
    {
        // res is the time left after this one-second tick; with indicatorTime 30, recoverTime 0.5
        // gives res -0.5, so recoverTime becomes 29.5 and one fish is added.
        float res = mRecoverTime - time;
        if (res > 0)
        {
            mRecoverTime -= time;
        }
        else if (res <= 0f)
        {
            if (res > -time)
            {
                mRecoverTime = mIndicatorTime + res;
            }
            else if (res <= -time)
            {
                int num = (int) (-res / mIndicatorTime);
                fishCollect += num;
                mRecoverTime = res + (num + 1) * mIndicatorTime;
            }

            fishCollect++;
        }

        FishCountTextViewUpdate();
    }

    public void FishCountTextViewUpdate()
    {
        if (fishCountText != null)
        {
            fishCountText.text = Utils.FormatNum(fishCollect);
        }
    }

    public void Collect_UIShow(bool Show)
    {
        if (MapManager.Instance.uiMap == null) return;

        if (Show)
        {
            MapManager.Instance.uiMap.FishCollect.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
            MapManager.Instance.uiMap.FishCollect.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            MapManager.Instance.uiMap.FishCollect.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
            MapManager.Instance.uiMap.FishCollect.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
        }
    }

    public int MinCollectCount = 1;

    private int MinCollectCount4UI = 1;

    public bool CanCollect()
    {
        return mFishCollect >= MinCollectCount4UI;
    }

    private const int MIN_COLLECT_COUNT = 10;

    public void CalculationMinCollectFish4UI()
    {
        // CanCollect uses this threshold: one hour's worth of fish, rounded up, with a floor of
        // 10, so indicatorTime 60 gives 60, while 600 gives 6, which is raised to 10.
        MinCollectCount4UI = Mathf.CeilToInt((3600f / mIndicatorTime));

        if (MinCollectCount4UI < MIN_COLLECT_COUNT)
        {
            MinCollectCount4UI = MIN_COLLECT_COUNT;
        }
    }
}
