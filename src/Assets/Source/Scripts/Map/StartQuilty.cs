/*
 * Turns every registered transform toward the main camera each frame. The static instance points
 * to the latest awakened object and is cleared on destroy. Fans is created in Start, so AddFan
 * must run after Start.
 */
using UnityEngine;

public class StartQuilty : MonoBehaviour
{

    public static StartQuilty instance;
    Transform[] Fans;
    Transform Star;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        Fans = new Transform[0];
        Star = Global.camera.transform;
    }

    // Update is called once per frame
    void Update()
    {
        ChaseStar(Star);
    }

    void OnDestroy()
    {
        Fans = null;
        Star = null;
        instance = null;
    }

    void ChaseStar(Transform target)
    {
        if (target == null || Fans.Length == 0)
        {
            return;
        }
        for (int i = Fans.Length - 1; i >= 0; i--)
        {
            Fans[i].LookAt(target);
        }
    }

    public void AddFan(Transform fan)
    {
        if (fan == null)
        {
            return;
        }
        // Each call copies into an array one larger, appending the new transform last.
        Transform[] newArray = new Transform[Fans.Length + 1];
        newArray[Fans.Length] = fan;
        for (int i = Fans.Length - 1; i >= 0; i--)
        {
            newArray[i] = Fans[i];
        }
        Fans = newArray;
    }
}
