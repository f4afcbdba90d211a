/*
 * Octopus pet whose skill rises from the sea onto an island picked by the skill result. UseSkill
 * reads the island index from the passed table through OnUseSkillResult before ShowTime needs it.
 * It keeps Global.locked set only while the pet moves in, and destroys the pet ten seconds later.
 * MoveAndScaleWithStealCamera is a separate step that shrinks the pet a little and drifts it
 * toward the camera.
 */
using Holoville.HOTween;
using System;
using System.Collections;
using UnityEngine;

public class Octopus : PetModel
{
	private Vector3 finalRotation;

	private int islandIndex;

	protected override void Awake()
	{
		base.Awake();
		this.id = 4;
		this.imgPos = new Vector3(-1.58f, 0.37f, 1.32f);
		this.imgAngles = new Vector3(11.30743f, 307.9269f, 359.5056f);
		this.imgScale = 2.093426f;
		this.detailScale = 1.999308f;
	}

	public override IEnumerator PlayUIDetailShowMotion()
	{
		this.PlayUIDetailShowMotion(new Vector3(3.09f, 0.73f, -9.4f), this.imgPos, 0.427177f, this.detailScale, 1f);
		yield return new WaitForSeconds(1f);
		yield break;
	}

	public override IEnumerator UseSkill(Hashtable ht = null)
	{
		base.transform.localScale = Vector3.one * 2f;
		Global.locked = true;
		// The result is handled at once from ht. islandIndex must be set here because ShowTime
		// indexes the islands with it.
		this.InitAndListenSkillRequest();
		this.OnUseSkillResult(ht);
		AudioPlayer.Play("PetOctopusSkill.mp3");
		this.PlaySkillMotion();
		yield return this.ShowTime();
		Global.locked = false;
		yield return new WaitForSeconds(10f);
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	public override IEnumerator ShowTime()
	{
		// The pet starts at the island's height but at x 0 and z -25, and ends 3 units above the
		// island.
		Vector3 startPos = new Vector3(0f, Global.stealController.islands[this.islandIndex].transform.position.y, -25f);
		Vector3 targetPos = Global.stealController.islands[this.islandIndex].transform.position + Vector3.up * 3f;
		base.transform.eulerAngles = Vector3.zero;
		float duration = 1f;
		float time = 0f;
		while (time < duration)
		{
			base.transform.position = Vector3.Lerp(startPos, targetPos, time / duration);
			base.transform.LookAt(Global.camera.transform);
			// Only the yaw from LookAt is kept, so the pet faces the camera without tilting.
			base.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
			time += Time.deltaTime;
			yield return null;
		}
		// Snaps to the exact target, because the last loop frame's fraction is below 1.
		base.transform.position = targetPos;
		yield break;
	}

	protected override void OnUseSkillResult(object obj)
	{
		base.OnUseSkillResult(obj);
		// islandIndex is read only when useSkillSucc is true; otherwise it keeps its previous
		// value.
		if (!this.useSkillSucc)
		{
			return;
		}
		Hashtable hashtable = obj as Hashtable;
		this.islandIndex = (int)hashtable["index"];
	}

	public void MoveAndScaleWithStealCamera()
	{
		HOTween.To(base.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 1.24f));
		base.StartCoroutine(this.LookAtCameraAndMove());
	}

	private IEnumerator LookAtCameraAndMove()
	{
		Vector3 pos = base.transform.position;
		float time = 0.5f;
		float duration = time;
		while ((time -= Time.deltaTime) >= 0f)
		{
			base.transform.LookAt(Global.camera.transform);
			base.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
			// The offset is the direction from the fixed start toward the camera plus a 0.55
			// downward bias, times the elapsed fraction times 3. Halfway, with time at 0.25 of
			// 0.5, the offset is 1.5 times that vector.
			base.transform.position = pos + (Vector3.Normalize(Global.camera.transform.position - pos) + Vector3.down * 0.55f) * (1f - time / duration) * 3f;
			yield return null;
		}
		base.transform.position = pos + (Vector3.Normalize(Global.camera.transform.position - pos) + Vector3.down * 0.55f) * 3f;
		yield break;
	}
}
