/*
 * Runs the pet panel. Show and Hide fade its canvas group and toggle the floating spirits.
 * RefreshPanel lays pet cards from UIPet.cardPool into two rest rows and refreshes the carry area.
 * ReplaceCarry moves a resting pet into the carry slot held in replaceCache. It plays a flying
 * effect along a randomized curve, keeps Global.locked set meanwhile, then reinitializes the slot
 * and refreshes card energy.
 */
using System.Collections;
using UnityEngine;

public class UIPets : MonoBehaviour
{
    public UIPetCarryArea carryArea;

    CanvasGroup canvasGroup;
    Transform rest1, rest2;

    [SerializeField]
    GameObject[] effects;
    [SerializeField]
    GameObject spirits;

    /// <summary>
    /// The carry slot chosen for replacement; Show and RefreshPanel clear it and ReplaceCarry
    /// consumes it.
    /// </summary>
    [System.NonSerialized]
    public UIPetCarry replaceCache = null;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        rest1 = transform.FindChild("rest/row1");
        rest2 = transform.FindChild("rest/row2");
        carryArea = transform.FindChild("carry_").GetComponent<UIPetCarryArea>();

        canvasGroup.alpha = 0f;
        spirits.SetActive(false);
    }

    public void Show()
    {
        Holoville.HOTween.HOTween.Kill(canvasGroup);
        gameObject.SetActive(true);
        // The spirits are enabled only after the fade-in completes.
        Holoville.HOTween.HOTween.To(canvasGroup, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 1)
            .OnComplete(() =>
            {
                spirits.SetActive(true);
            }));
        replaceCache = null;
    }

    public void RefreshPanel()
    {
        UIPet.cardPool.Recycle();
        foreach (int pid in Pet.datas.Keys)
        {
            UIPetCard c = UIPet.cardPool.Retrive().GetComponent<UIPetCard>();
            // Fills row1 up to three cards, then puts each later card in row2.
            c.transform.SetParent(rest1.childCount < 3 ? rest1 : rest2, false);
            c.Init(pid);
        }
        carryArea.ShowCarries();

        replaceCache = null;
    }

    public void Hide()
    {
        PetCameraController.ResetCameraState();
        carryArea.CleanEffects();
        Holoville.HOTween.HOTween.Kill(canvasGroup);
        // Cards, carries and the panel are deactivated only once the 0.2 second fade-out
        // completes.
        Holoville.HOTween.HOTween.To(canvasGroup, 0.2f, new Holoville.HOTween.TweenParms().Prop("alpha", 0)
            .OnComplete(() =>
            {
                UIPet.cardPool.Recycle();
                carryArea.HideCarries();
                spirits.SetActive(false);
                gameObject.SetActive(false);
            }));
    }

    /// <summary>
    /// Searches row1 before row2 and returns null when no card has the id.
    /// </summary>
    public UIPetCard FindCard(int id)
    {
        foreach (UIPetCard card in rest1.GetComponentsInChildren<UIPetCard>())
        {
            if (card.id == id)
                return card;
        }
        foreach (UIPetCard card in rest2.GetComponentsInChildren<UIPetCard>())
        {
            if (card.id == id)
                return card;
        }

        return null;
    }

    public IEnumerator ReplaceCarry(int id)
    {
        // The chosen pet is marked carried even when no slot is cached, and in that case nothing
        // more happens.
        UIPet.hasChangedCarryStatus = true;
        Pet.datas[id].status = PetStatus.carry;

        if (replaceCache == null)
            yield break;

        // The displaced pet returns to rest only if the slot held a valid id.
        if (Pet.CheckID(replaceCache.id))
        {
            //Cache to rest
            Pet.datas[replaceCache.id].status = PetStatus.rest;
        }

        //Transport Effect
        Vector3 tarPos = replaceCache.transform.position;
        Vector3 startPos = FindCard(id).transform.position;
        AudioPlayer.Play("PetCarry.mp3");
        // Stays set until the effect ends and every card's energy is refreshed.
        Global.locked = true;
        Transform trans = Instantiate<GameObject>(effects[0]).transform;
        trans.position = startPos;
        Destroy(trans.gameObject, 0.8f);
        yield return new WaitForSeconds(0.2f);
        // Flight time is the distance divided by 10, so points 5 units apart give a 0.5 second
        // flight.
        float duration = (tarPos - startPos).magnitude / 10;
        float time = 0;
        Transform[] line = new Transform[3];
        line[0] = Instantiate<GameObject>(effects[1]).transform;
        Vector3[] randPos = new Vector3[3];
        Vector3 mid = (tarPos + startPos) / 2;
        randPos[0] = mid + Random.onUnitSphere;
        randPos[0].z = mid.z;

        // Each candidate control point is offset from the midpoint by 0.5 to 1.5 times duration*4
        // per axis. The y sign depends on which side the target lies, and one candidate is picked
        // at random.
        if(mid.x>tarPos.x)
        {
            randPos[1] = mid + new Vector3(Random.value + 0.5f, Random.value + 0.5f, 0) * duration * 4;
            randPos[2] = mid - new Vector3(Random.value + 0.5f, Random.value + 0.5f, 0) * duration * 4;
        }
        else
        {
            randPos[1] = mid + new Vector3(Random.value + 0.5f, -Random.value - 0.5f, 0) * duration * 4;
            randPos[2] = mid - new Vector3(Random.value + 0.5f, -Random.value - 0.5f, 0) * duration * 4;
        }
        mid = Random.value > 0.5f ? randPos[1] : randPos[2];
        while (duration - time > 0)
        {
            // time/duration rises from 0 toward 1, and the loop stops once time reaches duration.
            line[0].position = Bezier.GetPoint(startPos, mid, tarPos, time / duration);

            yield return null;
            time += Time.deltaTime;
        }
        Destroy(line[0].gameObject, 0.1f);
        trans = Instantiate<GameObject>(effects[2]).transform;
        trans.position = tarPos;

        replaceCache.Init(id, true);
        replaceCache = null;
        yield return new WaitForSeconds(0.5f);
        Destroy(trans.gameObject);

        // Unmasks the parent pet window and refreshes energy on every resting card.
        GetComponentInParent<UIPet>().MaskAll(false);
        foreach (UIPetCard card in rest1.GetComponentsInChildren<UIPetCard>())
        {
            card.RefreshEnergy();
        }
        foreach (UIPetCard card in rest2.GetComponentsInChildren<UIPetCard>())
        {
            card.RefreshEnergy();
        }
        Global.locked = false;
    }
}
