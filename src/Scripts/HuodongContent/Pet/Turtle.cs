/*
 * Plays the turtle pet's skill on a fixed timeline. It starts a scale animation and a fast rise
 * from below, and enables the child sphere collider. The skill motion follows at 0.2 s and the
 * scale animation stops 0.716 s later. After a further 2.117 s the happy motion plays, and the
 * object is destroyed 3 s after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class Turtle : PetModel
{
    protected override void Awake()
    {
        base.Awake();
        id = 3;

        imgPos = new Vector3(-1.44f, -0.67f, 0.52f);
        imgAngles = new Vector3(17.46f, 334.63f, 1.12f);
        imgScale = 1.15f;
        detailScale = 1.388927f;
    }

    public override IEnumerator PlayUIDetailShowMotion()
    {
        // Uses a fixed start position rather than one derived from imgPos, and speeds the animator
        // to 1.5x. The wait is 0.7 × 5 = 3.5 s.
        PlayUIDetailShowMotion(new Vector3(0.28f, -0.43f, -0.24f), imgPos, imgScale, detailScale, 0.7f);
        animator.speed = 1.5f;
        yield return new WaitForSeconds(0.7f * 5f);
    }

    public override IEnumerator UseSkill(Hashtable ht = null)
    {
        AudioPlayer.Play("PetTurtleSkill.mp3");
        PlayAnimScale();
        // ShowTime is started without waiting, so the rise runs alongside the skill timeline.
        StartCoroutine(ShowTime());
        GetComponentInChildren<SphereCollider>().enabled = true;

        // 1.3 / 6.5 = 0.2 s before the skill motion.
        yield return new WaitForSeconds(1.3f / 6.5f);
        PlaySkillMotion();

        yield return new WaitForSeconds(0.716f);

        StopAnimScale();

        yield return new WaitForSeconds(2.117f);

        PlayHappyMotion();
        yield return new WaitForSeconds(3f);
        Destroy(gameObject);
    }

    public override IEnumerator ShowTime()
    {
        // Starts below the surface at y = -2.5 and rises to y = -0.98 over 0.18 s with linear
        // easing, facing 340° around Y.
        transform.position = new Vector3(17.59f, -2.5f, -17.58f);
        transform.eulerAngles = Vector3.up * 340;
        HOTween.To(transform, 0.18f, new TweenParms().Prop("position", new Vector3(17.59f, -0.98f, -17.58f)).Ease(EaseType.Linear));
        yield break;
    }
}
