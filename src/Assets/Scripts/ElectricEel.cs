/*
 * Electric eel pet: Awake sets its id and the pose and scales for its image and detail views. The
 * elec object is hidden each time the pet is enabled and is shown only by the detail motion. Its
 * skill turns the pet itself into a gravity-free, rotating Shell and hands it to the
 * AttackController.
 */
using System.Collections;
using UnityEngine;

public class ElectricEel : PetModel
{
	[SerializeField]
	private GameObject elec;

	protected override void Awake()
	{
		base.Awake();
		this.id = 2;
		this.imgPos = new Vector3(-0.64f, 0.31f, -0.15f);
		this.imgAngles = Vector3.up * 319.6645f;
		this.imgScale = 0.04698613f;
		this.detailScale = 0.04994361f;
	}

	private void OnEnable()
	{
		this.elec.SetActive(false);
	}

	public override IEnumerator UseSkill(Hashtable ht = null)
	{
		base.gameObject.AddComponent<Rigidbody>().useGravity = false;
		base.gameObject.AddComponent<Autorotation>();
		Object.FindObjectOfType<AttackController>().ReplaceShell2Pet(base.gameObject.AddComponent<Shell>(), 0.15f);
		yield break;
	}

	public override IEnumerator ShowTime()
	{
		this.PlayHappyMotion();
		yield return new WaitForSeconds(3f);
		yield break;
	}

	public void PlayAttackMotion()
	{
		this.PlaySkillMotion();
	}

	public override IEnumerator PlayUIDetailShowMotion()
	{
		this.elec.SetActive(true);
		// The detail motion starts from half the image scale and grows to detailScale over 0.5 s;
		// 0.04698613 * 0.5 gives about 0.0235, growing to 0.04994361.
		this.PlayUIDetailShowMotion(new Vector3(3.09f, 0.73f, -9.4f), this.imgPos, this.imgScale * 0.5f, this.detailScale, 0.5f);
		yield break;
	}
}
