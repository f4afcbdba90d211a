/*
 * Drives the starfish pet's repair skill. UseSkill reads a Hashtable holding the repair list, the
 * island and an optional model position, then starts one Repair coroutine per StarFishRepair
 * entry. Each Repair writes the target HP into the island data and rebuilds that building. It then
 * shrinks the old building away, grows the new one in and shows a pooled repair effect at the
 * building's spot. StarFishRepair holds a zero-based building index with from/to HP values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Holoville.HOTween;

public class Starfish : PetModel
{
    protected override void Awake()
    {
        base.Awake();
        id = 5;

        // Portrait placement, rotation and scales, read by the UI detail motion below.
        imgPos = new Vector3(-0.13f, 0.5f, 0.11f);
        imgAngles = new Vector3(11.95f, 310.63f, 358.84f);
        imgScale = 0.087f;
        detailScale = 0.09516646f;
    }

    private Vector3 modelPos;
    private List<StarFishRepair> repairList;
    private Island island;

    public override IEnumerator UseSkill(Hashtable ht = null)
    {
        // Both the repair list and the island are required; without either key the skill ends with
        // no effect.
        if (ht == null || !ht.ContainsKey("repairList") || !ht.ContainsKey("island"))
            yield break;
        repairList = (List<StarFishRepair>)ht["repairList"];
        island = (Island)ht["island"];

        // With a model position, the entrance animation plays there first, and each repair then
        // waits 0.2 s before its effect appears.
        if (ht.ContainsKey("modelPos"))
        {
            modelPos = (Vector3)ht["modelPos"];
            yield return StartCoroutine(ShowTime());
            yield return new WaitForSeconds(0.4f);

            AudioPlayer.Play("PetStarFishRepair.mp3");
            foreach (StarFishRepair re in repairList)
            {
                // Repairs run on CoroutineProxy rather than on this component, so they are not
                // stopped when this pet object is destroyed.
                CoroutineProxy.Start(Repair(re, 0.2f));
            }
        }
        else
        {
            // Without a model position, the pet is moved 100 units up and destroyed after 3 s,
            // while the repairs start at once with no delay.
            transform.position += Vector3.up * 100;
            Destroy(gameObject, 3);

            AudioPlayer.Play("PetStarFishRepair.mp3");
            foreach (StarFishRepair re in repairList)
            {
                CoroutineProxy.Start(Repair(re));
            }
        }

    }
    /// <summary>
    /// 海星出场动画
    /// </summary>
    public override IEnumerator ShowTime()
    {
        // Places the model at modelPos facing the camera and plays the skill motion. After 5.3 s
        // it spawns effect 5 at its position and destroys itself 0.067 s later.
        AudioPlayer.Play("PetStarFishAppear.mp3");
        transform.position = modelPos;
        transform.LookAt(Global.camera.transform);
        transform.localScale = Vector3.one * 0.03703431f;
        PlaySkillMotion();

        yield return new WaitForSeconds(5.3f);

        GameObject effect = Instantiate(Pet.GetEffect(5));
        effect.transform.position = transform.position;

        yield return new WaitForSeconds(0.067f);

        Destroy(gameObject);
    }

    IEnumerator Repair(StarFishRepair repair, float delay = 0)
    {
        // Stops quietly if the island or its data is gone.
        if (island == null || island.data == null)
            yield break;
        // A building at level 0 or below cannot be repaired, so the error is logged and the
        // coroutine stops.
        if (island.data.buildings[repair.index] <= 0)
        {
            Debug.LogError("Cannot repair. The building level is 0. buildingIndex:" + repair.index);
            yield break;
        }

        Vector3 goalLocalPosition = Island.GetBombConfig(island.data.islandId, repair.index);
        Vector3 goalPosition = island.transform.TransformPoint(goalLocalPosition);

        // The old building is captured before the rebuild, because GetBuilding is read again
        // afterwards to get the new one.
        GameObject oldBuilding = island.GetBuilding(repair.index);
        // The repaired HP is written before CreatBuilding is awaited, so the new value is already
        // in place when the building is recreated.
        island.data.buildingHps[repair.index] = repair.to;
        yield return island.CreatBuilding(repair.index, true);
        GameObject newBuilding = island.GetBuilding(repair.index);

        if (newBuilding == null)
        {
            Debug.LogError("Creat building failed.");
            yield break;
        }
        // The new building stays hidden through the delay and the old building's shrink, so both
        // are never visible together.
        newBuilding.SetActive(false);
        yield return new WaitForSeconds(delay);

        GameObject go = Global.assets.buildingRepair.Retrive();
        go.SetActive(true);
        go.transform.position = goalPosition;

        // Timeline: the old building shrinks to 30% over 0.5 s and is destroyed at 1 s. The new
        // one then appears at 30% of its scale and tweens back to full size over 0.5 s. The effect
        // is recycled 1 s later.
        if (oldBuilding != null)
            HOTween.To(oldBuilding.transform, 0.5f, new TweenParms().Prop("localScale", oldBuilding.transform.localScale * 0.3f));
        yield return new WaitForSeconds(1);
        if (oldBuilding != null)
            Destroy(oldBuilding);
        if (newBuilding != null)
        {
            newBuilding.SetActive(true);
            Vector3 newBuildingScale = newBuilding.transform.localScale;
            newBuilding.transform.localScale = newBuildingScale * 0.3f;
            HOTween.To(newBuilding.transform, 0.5f, new TweenParms().Prop("localScale", newBuildingScale));
        }

        yield return new WaitForSeconds(1);
        Global.assets.buildingRepair.Recycle();
    }
    /// <summary>
    /// 进入个人详情界面时的动画
    /// </summary>
    public override IEnumerator PlayUIDetailShowMotion()
    {
        // Slides the portrait from imgPos offset by (10, 0, -10) back to imgPos over 0.5 s while
        // scaling from imgScale to detailScale.
        PlayUIDetailShowMotion(imgPos + new Vector3(1f, 0, -1f) * 10, imgPos, imgScale, detailScale, 0.5f);
        yield return new WaitForSeconds(0.5f);
    }
}

/// <summary>
/// 海星修复顺序和血量信息
/// </summary>
public class StarFishRepair
{
    public int index { get { return _index; } }
    public float from { get { return _from; } }
    public float to { get { return _to; } }
    int _index;
    float _from;
    float _to;

    /// <summary>
    /// The index is one-based and is used as the JSON key. For example, index 3 reads the array
    /// under "3", takes element 0 as from and element 1 as to, and stores index 2.
    /// </summary>
    public StarFishRepair(int index, JsonData json)
    {
        _index = index - 1;
        JsonData[] objs = JsonUtils.GetArray(json, index.ToString());
        _from = JsonUtils.ToFloat(objs[0]);
        _to = JsonUtils.ToFloat(objs[1]);
    }
    /// <summary>
    /// This overload stores the index unchanged, so callers pass an already zero-based index.
    /// </summary>
    public StarFishRepair(int index, float from, float to)
    {
        _index = index;
        _from = from;
        _to = to;
    }
}
