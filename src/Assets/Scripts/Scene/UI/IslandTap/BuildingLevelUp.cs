/*
 * Plays a building level-up effect each time the object is enabled: a light effect appears after
 * 1.6 seconds, while a single role object moves through the anchor transforms in roles and skips
 * one of them at random.
 */
using UnityEngine;
using System.Collections;

public class BuildingLevelUp : MonoBehaviour
{
    public GameObject lightEffect;
    public Transform[] roles = new Transform[3];
    public Transform role;

    private Animation mAnimation;

    void Awake()
    {
        mAnimation = GetComponentInChildren<Animation>();
        mAnimation.enabled = true;
        role.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        StartCoroutine(PlayLight(1.6f));
        StartCoroutine(PlayRole());
    }

    IEnumerator PlayLight(float delay)
    {
        lightEffect.SetActive(false);
        yield return new WaitForSeconds(delay);
        lightEffect.SetActive(true);
    }

    IEnumerator PlayRole()
    {
        // Random.Range with ints excludes the upper bound, so the skipped index is 0, 1 or 2.
        var index = Random.Range(0, 3);
        for (int i = 0; i < roles.Length; i++)
        {
            if (i == index)
            {
                continue;
            }

            role.gameObject.SetActive(true);
            role.localPosition = roles[i].localPosition;
            role.localEulerAngles = roles[i].localEulerAngles;
            role.localScale = roles[i].localScale;

            int times = 2;
            // Each anchor is held for 2 * 0.733 / 1.5, about 0.98 seconds, and the role is then
            // hidden for a frame.
            yield return new WaitForSeconds(times * 0.733f / 1.5f);
            role.gameObject.SetActive(false);
            yield return 0;
        }
    }
}
