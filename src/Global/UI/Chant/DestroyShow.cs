using UnityEngine;

public class DestroyShow : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // Shown only above Global.seaPlaneY. The height is the local y, measured in the parent's
        // space.
        if (transform.localPosition.y > Global.seaPlaneY) {
            transform.gameObject.SetActive(true);
        } else {
            transform.gameObject.SetActive(false);
        }
	}
}
