/*
 * Attaches the AttackCannon model's Animation under this gift item and plays its "Shoot" clip when
 * OnAnimComplete is called.
 */
using System.Collections;
using UnityEngine;

public class GiftItemCannon : MonoBehaviour {
    private Animator animator;
    private Animation mAnimation;

    private IEnumerator Start()
    {
        animator = GetComponent<Animator>();
        // The Animator stays off until mAnimation is set, which OnAnimComplete needs.
        animator.enabled = false;
        ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackCannon");
        yield return request;
        GameObject go = Instantiate(request.asset as GameObject);
        mAnimation = go.GetComponentInChildren<Animation>();
        mAnimation.transform.SetParent(this.transform, false);
        Destroy(go);
        animator.enabled = true;
    }

    public void OnAnimComplete()
    {
        mAnimation.Play("Shoot");        
    }
}
