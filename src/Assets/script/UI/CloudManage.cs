/*
 * Loads and instantiates the Cloud prefab on the first Show, holding Global.locked true during the
 * load. It then drives the prefab's Animator: Show fires Close and waits out the state's length
 * plus 0.1 s, and Hide fires Open and hides the progress text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CloudManage : MonoBehaviour {

    private Animator animator;

    private GameAssetRequest request;
    private GameObject cloud;
    private Text progressText;

    public float progress{
        set
        {
            if (this.progressText != null) {
                if (!this.progressText.gameObject.activeInHierarchy)
                {
                    this.progressText.gameObject.SetActive(true);
                }
                // The value is clamped to 0..1 and truncated, so 0.456 shows "45%" and 1.2 shows
                // "100%".
                value = Mathf.Clamp01(value);
                this.progressText.text = string.Format("{0}%", (int)(value * 100));
            }
        }
    }

    public IEnumerator Show()
    {
		if (cloud == null) {
			Global.locked = true;
			request = GameAssets.LoadAsync<GameObject> ("Cloud/Cloud");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			cloud = GameObject.Instantiate<GameObject> (prefab);
			animator = cloud.GetComponent<Animator> ();
			progressText = cloud.transform.FindChild("progress").GetComponent<Text> ();
			progressText.text = string.Empty;
			progressText.gameObject.SetActive(true);
			Global.locked = false;
		}

        animator.SetTrigger("Close");
        // Waiting one frame lets the animator enter the triggered state before its length is read.
        yield return 0;
        float length = animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(length + 0.1f);
    }

    public IEnumerator Hide()
    {
        // Calling Hide before any Show does nothing, because the animator is only created there.
        if (animator != null) {
            animator.SetTrigger("Open");
            yield return 0;
            float length = animator.GetCurrentAnimatorClipInfo (0).Length; 
			progressText.text = string.Empty;
			progressText.gameObject.SetActive (false);
            yield return new WaitForSeconds(length);
        }
    }
}
