/*
 * Groups one scene chunk's road, scenery and background objects so they are shown or hidden
 * together. SetActive records the state even before the objects exist and skips any call that does
 * not change it, and MapScene reads active when it instantiates them.
 */
using UnityEngine;

public class MapScenePart
{
    private bool mActive = true;
    public GameObject Roads;
    public GameObject Scene;
    public GameObject background;
    public int SceneNO = -1;

    public bool active
    {
        get
        {
            return this.mActive;
        }
    }

    public bool HasInit = false;

    public void SetActive(bool active)
    {
        if (active == this.mActive)
        {
            return;
        }
        this.mActive = active;
        if (Roads != null)
        {
            Roads.SetActive(active);
        }
        if (Scene != null)
        {
            Scene.SetActive(active);
        }
        if (background != null)
        {
            background.SetActive(active);
        }
    }
}
