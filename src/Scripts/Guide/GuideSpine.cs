/*
 * ShowCG, run as a coroutine, activates CG1 for 13 seconds, then CG2 for 13 seconds, deactivating
 * each in turn.
 */
using UnityEngine;
using System.Collections;

public class GuideSpine : MonoBehaviour
{
    public GameObject CG1;
    public GameObject CG2;
    public void Show(GameObject go)
    {
        go.SetActive(true);
    }
    public void Hide(GameObject go)
    {
        go.SetActive(false);
    }
    public IEnumerator ShowCG()
    {
        Show(CG1);
        yield return new WaitForSeconds(13f);
        Hide(CG1);
        Show(CG2);
        yield return new WaitForSeconds(13f);
        Hide(CG2);
    }
}
