using UnityEngine;

public class SeaEffect : MonoBehaviour {
    //watch material class
    private Material mat;

    // Use this for initialization
    void Awake() {
        //watch in Awake
        mat = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update() {
        // Unity's .material gives this renderer its own instance. The displacement swings between
        // ±0.04 with a period of about 78.5 s.
        float tmp = Mathf.Sin(Time.time * 0.08f) * 0.04f;
        mat.SetFloat("_uvDisplacement", tmp);
    }
}
