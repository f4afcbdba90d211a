/*
 * Plays the pet level-up and hit effects from one prefab instance, loaded on first use and
 * parented under /Pet. Show runs PlayEffect. After 0.4 s, three moving objects fly to the target
 * in 0.3 s, two along curves and one in a straight line. The main effect and text then show for
 * 1.5 s, and a PetRawImg click event asks the pet to react. ShowHit shows the hit object for 0.5
 * s, cloning it when it is busy. Both hold Global.locked for their whole run.
 */
using System.Collections;
using UnityEngine;

public class PetLvUpEffect : MonoBehaviour
{
    private static PetLvUpEffect effect;

    /// <summary>
    /// PlayEffect addresses indices 0, 1 and 2 directly, so the array needs at least three entries.
    /// </summary>
    public Transform[] movings = new Transform[3];
    public GameObject mainEffect, hit;
    private GameObject txtCanvas;

    public static void Show(Vector3 btnPos, Vector3 endPos, int petID)
    {
        Initialize();
        CoroutineProxy.Start(effect.PlayEffect(btnPos, endPos, petID));
    }

    //初始化控制器
    static void Initialize()
    {
        if (effect == null)
        {
            effect = Instantiate(Resources.Load<GameObject>("Prefabs/Pet/Effect/lvUp")).GetComponent<PetLvUpEffect>();
            effect.txtCanvas = Instantiate(Resources.Load<GameObject>(Global.platform == Platform.Tencent ? string.Empty : "Prefabs/Pet/Effect/lvUpEn"));
            var parent = GameObject.Find("/Pet");
            if (parent == null)
            {
                parent = new GameObject("Pet");
                parent.transform.position = Vector3.zero;
                parent.transform.localScale = Vector3.one;
                parent.transform.eulerAngles = Vector3.zero;
            }
            effect.transform.SetParent(parent.transform, true);
            effect.txtCanvas.transform.SetParent(parent.transform, false);
        }
    }

    public static void ShowHit(Vector3 pos)
    {
        Initialize();
        CoroutineProxy.Start(effect.PlayHit(pos));
    }

    //播放飞向模型并且受击的效果
    private IEnumerator PlayEffect(Vector3 btnPos, Vector3 endPos, int petID)
    {
        Global.locked = true;
        AudioPlayer.Play("PetLvUp.mp3");



        // Everything is hidden and reset to the button position first, so a replay starts from a
        // clean state.
        mainEffect.SetActive(false);
        txtCanvas.SetActive(false);

        hit.transform.position = btnPos;
        hit.SetActive(true);
        gameObject.SetActive(true);
        for (int i = 0, max = movings.Length; i < max; ++i)
        {
            movings[i].gameObject.SetActive(false);
            movings[i].position = btnPos;
        }
        yield return new WaitForSeconds(0.4f);
        for (int i = 0, max = movings.Length; i < max; ++i)
        {
            movings[i].gameObject.SetActive(true);
            movings[i].position = btnPos;
        }

        //start
        float startTime = Time.time;
        // Curve controls sit 2.5 units left and right of the midpoint, raised 60% of the way from
        // the midpoint's height to the end's. Example: btnPos y 0, endPos y 10 gives midpoint y 5
        // and control y 8. The two side curves start from those offset points, not from btnPos.
        Vector3 startMid = Vector3.Lerp(btnPos, endPos, 0.5f);
        Vector3 startL = startMid + Vector3.left * 2.5f;
        Vector3 startR = startMid + Vector3.right * 2.5f;
        Vector3 v0 = startL;
        v0.y = startMid.y + (endPos.y - startMid.y) * 0.6f;
        Vector3 v2 = startR;
        v2.y = v0.y;

        while (Time.time - startTime < 0.3f)
        {
            movings[0].position = Bezier.GetPoint(startL, v0, endPos, (Time.time - startTime) / 0.3f);
            movings[1].position = Vector3.Lerp(btnPos, endPos, (Time.time - startTime) / 0.3f);
            movings[2].position = Bezier.GetPoint(startR, v2, endPos, (Time.time - startTime) / 0.3f);
            yield return 0;
        }
        // Snaps all three onto endPos, because the loop's last frame can stop short of t = 1.
        movings[1].position = movings[2].position = movings[0].position = endPos;
        hit.SetActive(false);
        //mid
        yield return 0;
        foreach (var move in movings)
        {
            move.gameObject.SetActive(false);
        }

        mainEffect.transform.position = endPos;
        mainEffect.SetActive(true);
        txtCanvas.SetActive(true);
        // PetShow instances match the id and may start the pet's click motion, unless one played
        // within the last 3 seconds.
        if (Pet.CheckID(petID))
        {
            EventCenter.Invoke("PetRawImg", Utils.Hash("id", petID, "click", true));
        }

        //end
        yield return new WaitForSeconds(1.5f);
        mainEffect.SetActive(false);
        txtCanvas.SetActive(false);

        // Marks the guide step done only after the whole effect has finished.
        if (PetGuide.isGuiding)
        {
            PetGuide.levelUpFinished = true;
        }

        Global.locked = false;
    }

    //受击特效
    private IEnumerator PlayHit(Vector3 pos)
    {
        Global.locked = true;
        // The shared hit object is reused when idle. If it is still showing from an earlier call,
        // a temporary copy plays and is destroyed afterwards, so overlapping hits both appear.
        if (!hit.activeInHierarchy)
        {
            yield return Hit(hit, pos);
        }
        else
        {
            var newHit = Instantiate(hit);
            yield return Hit(newHit, pos);
            Destroy(newHit);
        }

        Global.locked = false;
    }

    /// <summary>
    /// The parameter hides the hit field, so this works on whichever object is passed, original or
    /// copy.
    /// </summary>
    IEnumerator Hit(GameObject hit, Vector3 pos)
    {
        hit.SetActive(true);
        hit.transform.position = pos;
        yield return new WaitForSeconds(0.5f);
        hit.SetActive(false);
    }
}
