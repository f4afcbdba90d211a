/*
 * Drives the lock on an undiscovered island. Awake puts it in an idle pose with effects off and
 * the Animator stopped. LockBreakAnim tilts the lock, starts its animation, effect and sound, then
 * shows the island effect 1.15 s later.
 */
using System.Collections;
using UnityEngine;

public class FindNewIslandLock : MonoBehaviour {

    public Animator lockMode;
    public GameObject lockEffect;
    public GameObject emptyIslandMode;
    public GameObject Shadow;
    public GameObject emptyIslandEffect;
    public GameObject lockRoot;

    void Awake()
    {
        lockMode.enabled = false;
        lockMode.gameObject.SetActive(true);
        lockEffect.SetActive(false);
        emptyIslandMode.SetActive(true);
        Shadow.SetActive(true);
        emptyIslandEffect.SetActive(false);
        lockRoot.transform.localEulerAngles = Vector3.zero;
    }

    public IEnumerator LockBreakAnim()
    {
        lockRoot.transform.localEulerAngles = new Vector3(25, 0, 0);
        lockMode.enabled = true;
        lockEffect.SetActive(true);
        AudioPlayer.Play("NewIslandChangeIsland.mp3");

        yield return new WaitForSeconds(1.15f);

        emptyIslandEffect.SetActive(true);

    }
}
