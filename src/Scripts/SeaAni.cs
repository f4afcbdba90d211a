using UnityEngine;

public class SeaAni : MonoBehaviour {
    //watch material class
    private Material mat;

    // Use this for initialization
    void Awake() {
        //watch in Awake
        mat = Utils.GetSharedMaterial(transform.GetComponent<MeshRenderer>());
    }

    // Update is called once per frame
    void Update() {
        float tick = Time.timeSinceLevelLoad;
        // IEEERemainder returns values in [-0.5, 0.5], and the tiling texture hides the jump. The
        // main texture repeats about every 67 s, the second one about every 125 s.
        mat.SetTextureOffset("_MainTex", new Vector2(0, 1.0f * (float)System.Math.IEEERemainder(tick * 0.015f, 1)));
        mat.SetTextureOffset("_ParticleTex2", new Vector2(0, 1 - 1.0f * (float)System.Math.IEEERemainder(tick * 0.008f, 1)));
    }
}
