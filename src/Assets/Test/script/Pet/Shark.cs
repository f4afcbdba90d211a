/*
 * Sets up one pet model. Awake gives it its id, the pose and scales that PetModel uses for the
 * texture and detail views, and a short detail show motion. UseSkill instantiates an effect under
 * the pet, adds physics, rotation and Shell components, then hands the shell to the scene's
 * AttackController. The tail effect is created once, on demand, under a bone of the model.
 */
using System.Collections;
using UnityEngine;

public class Shark : PetModel
{

    protected override void Awake()
    {
        // base.Awake runs first because it finds the animator and moves the model far above the
        // scene before these fields are set.
        base.Awake();
        id = 6;
        imgPos = new Vector3(-1.18f, 0, 1.57f);
        imgAngles = new Vector3(7.498568f, 12.61567f, 10.27554f);
        imgScale = 0.8858579f;
        detailScale = 1f;
    }

    public override IEnumerator PlayUIDetailShowMotion()
    {
        PlayUIDetailShowMotion(new Vector3(3.09f, 0.73f, -9.4f), imgPos, 0.427177f, detailScale, 0.5f);
        yield break;
    }

    public override IEnumerator UseSkill(Hashtable ht = null)
    {
        var effect = Instantiate(Pet.GetEffect(6));
        effect.transform.SetParent(transform, false);

        // Gravity is switched off on the added Rigidbody so the pet is not pulled down once it
        // acts as a shell.
        gameObject.AddComponent<Rigidbody>().useGravity = false;
        gameObject.AddComponent<Autorotation>();

        //AttackController负责子弹发射和炮筒动画
        var attackController = FindObjectOfType<AttackController>();
        var shell = gameObject.AddComponent<Shell>();
        attackController.ReplaceShell2Pet(shell, 0.15f);

        yield break;
    }

    public override IEnumerator ShowTime()
    {
        yield break;
    }

    public override void ShowTailEffect()
    {
        if (tailEffect == null)
        {
            tailEffect = (GameObject)Instantiate(Resources.Load("Prefabs/Pet/Effect/6_TailEffect"));
            tailEffect.transform.SetParent(transform.Find("Shark/bone00/bone01"), false);
        }
    }
}
