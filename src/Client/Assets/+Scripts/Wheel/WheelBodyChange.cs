/*
 * Switches the wheel body between two looks when ChangeWheelForNewBieGuide fires:
 * Wheel.ChangeWheel sends false during the guide steps and true outside them.
 */
using UnityEngine;

public class WheelBodyChange : MonoBehaviour {
    public GameObject StaticDecoration;
    GameObject Decorotion;
    public MeshRenderer Cashking;
    public MeshRenderer RotateBody;

    public GameObject Kuang;
    public GameObject LeftDecoration;
    public GameObject RightDecoration;
    public GameObject pointer;
    public GameObject Energy;
    public GameObject Effect;

    Material mat;
    Shader shader;

    /// <summary>
    /// Subscribed in Awake and removed in OnDestroy, so it keeps listening while the object is
    /// inactive.
    /// </summary>
    void Awake() {
        EventCenter.AddListener("ChangeWheelForNewBieGuide", ChangeWheel);
    }

    void OnDestroy() {
        EventCenter.RemoveListener("ChangeWheelForNewBieGuide", ChangeWheel);
    }

    /// <summary>
    /// Expects a direct child named Decoration. true shows the decorations and destroys the
    /// guide-only objects permanently, so a later false cannot restore them. false only hides both
    /// decorations.
    /// </summary>
    void ChangeWheel(object obj) {
        Decorotion = transform.FindChild("Decoration").gameObject;
        bool Guiding = (bool)obj;
        string SD = Guiding == true ? "Unlit/Texture" : "Particles/Alpha Blended";
        if (Guiding) {
            Decorotion.gameObject.SetActive(true);
            StaticDecoration.gameObject.SetActive(true);

            GameObject.Destroy(Kuang);
            GameObject.Destroy(LeftDecoration);
            GameObject.Destroy(RightDecoration);
            GameObject.Destroy(pointer);
            GameObject.Destroy(Energy);
            GameObject.Destroy(Effect);
        } else {
            Decorotion.gameObject.SetActive(false);
            StaticDecoration.gameObject.SetActive(false);
        }
    }
}
