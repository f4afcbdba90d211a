/*
 * Spawns ambient spirits and bubble bursts every frame on random timers. Up to five spirits are
 * made lazily and reused: an existing inactive one is shown before a new one is made. Every 2 to 4
 * seconds, a burst of 30 to 39 pooled bubbles starts at a random spawn rect, one bubble per frame.
 */
using System.Collections;
using UnityEngine;

public class SpiritController : MonoBehaviour
{
    [SerializeField]
    GameObject spiritPref, bubblePref;
    [SerializeField]
    RectTransform[] bubbleSpawn;

    UIPetSpirit[] spirits;
    float gapSpirit;

    ObjectPool bubblePool;
    float gapBubble;

    void Awake()
    {
        spirits = new UIPetSpirit[5];
        bubblePool = new ObjectPool(bubblePref, 150, false);
    }

    void Update()
    {
        SpiritCheck();
        BubbleCheck();
    }

    void SpiritCheck()
    {
        if (gapSpirit > 0)
        {
            gapSpirit -= Time.deltaTime;
            return;
        }
        foreach (var spirit in spirits)
        {
            // If all five slots are filled and active, nothing spawns and no new gap is set, so
            // the check repeats next frame.
            if (spirit != null && !spirit.active)
            {
                spirit.Show();
                ResetSpiritGap();
                return;
            }
        }
        for (int i = 0; i < spirits.Length; ++i)
        {
            if (spirits[i] == null)
            {
                spirits[i] = Instantiate(spiritPref).GetComponent<UIPetSpirit>();
                spirits[i].transform.SetParent(transform, false);
                spirits[i].Show();
                ResetSpiritGap();
                return;
            }
        }
    }

    void ResetSpiritGap()
    {
        // About 15% of the time the next spirit comes quickly, after 0.5 to 1 s; otherwise it
        // comes after 4 to 7 s.
        if (Random.value > 0.85f)
        {
            gapSpirit = Random.Range(0.5f, 1f);
        }
        else
        {
            gapSpirit = Random.Range(4f, 7f);
        }
    }

    void BubbleCheck()
    {
        if (gapBubble > 0)
        {
            gapBubble -= Time.deltaTime;
            return;
        }
        gapBubble = Random.Range(2f, 4f);
        StartCoroutine(CreateBubble());
    }

    IEnumerator CreateBubble()
    {
        int count = Random.Range(30, 40);
        // The integer Random.Range excludes its upper bound, so any spawn rect can be picked and
        // the index stays in range.
        var rect = bubbleSpawn[Random.Range(0, bubbleSpawn.Length)];
        for (int i = 0; i < count; ++i)
        {
            yield return null;
            bubblePool.Retrive().GetComponent<UIPetBubble>().Init(bubblePool, rect);
        }
    }
}
