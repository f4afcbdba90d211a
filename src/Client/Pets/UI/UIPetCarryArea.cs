/*
 * Creates three UIPetCarry sockets under the "sockets" child and fills them in order: carried
 * pets, then empty sockets up to Pet.socketCount, then locked ones. HideCarries records each
 * socket's id. While UIPetDetail is hiding, ShowCarries restores exactly that layout instead of
 * rebuilding it from Pet.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIPetCarryArea : MonoBehaviour
{
    [SerializeField]
    private GameObject carryPre;

    private UIPetCarry[] carrys = new UIPetCarry[3];

    private int[] showIDs;

    void Awake()
    {
        for (int i = 0; i < 3; i++)
        {
            carrys[i] = Instantiate(carryPre).GetComponent<UIPetCarry>();
            carrys[i].transform.SetParent(transform.FindChild("sockets"), false);
            carrys[i].Hide();
        }
    }

    public void ShowCarries()
    {
        // Restoring works only once HideCarries has stored ids.
        if (UIPetDetail.isHiding && showIDs != null)
        {
            for (int i = 0; i < 3; i++)
            {
                carrys[i].Init(showIDs[i]);
                carrys[i].Show();
            }
        }
        else
        {
            int count = Pet.carryList.Count;
            for (int i = 0; i < count; i++)
            {
                carrys[i].Init(Pet.carryList[i]);
                carrys[i].Show();
            }
            for (int i = count; i < Pet.socketCount; i++)
            {
                carrys[i].Init(0);
                carrys[i].Show();
            }
            // Locked sockets are numbered from the last index downward. Example: with socketCount
            // 1, index 2 gets -2 and index 1 gets -1. With socketCount 3 the loop does not run.
            int unlocks = -2;
            for (int i = 2; i >= Pet.socketCount; i--)
            {
                carrys[i].Init(unlocks);
                carrys[i].Show();
                unlocks++;
            }
        }
    }
    public void HideCarries()
    {
        if (showIDs == null)
        {
            showIDs = new int[3];
        }
        for (int i = 0; i < 3; i++)
        {
            carrys[i].Hide();
            showIDs[i] = carrys[i].id;
        }
    }

    public void CleanEffects()
    {
        if (carrys == null) return;
        foreach (var item in carrys)
        {
            if (item == null) continue;
            item.CleanEffect();
        }
    }

    /// <summary>
    /// Returns the first empty socket, or null when every socket holds a pet or is locked.
    /// </summary>
    public Transform Get1stSocket()
    {
        foreach (var item in carrys)
        {
            if (item.id == 0)
                return item.transform;
        }
        return null;
    }
}
