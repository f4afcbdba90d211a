/*
 * Mirrors serialized fog settings into Unity's global RenderSettings. Each property setter writes
 * its value through at once, Start pushes all of them, and Update re-applies any that differ each
 * frame. As a result, a change made elsewhere to the enforced RenderSettings fog values is undone
 * on the next frame while this component runs.
 */
using UnityEngine;

public class PropertyFog : MonoBehaviour
{

    [SerializeField]
    private bool mOpen = true;

    public bool Open
    {
        get
        {
            return this.mOpen;
        }
        set
        {
            this.mOpen =value;
            // Writes straight to the global setting, so MapSceneEffect setting this to false on
            // destroy turns fog off for the whole scene.
            RenderSettings.fog = mOpen;
        }
    }

    [SerializeField]
    private Color mFogColor = Color.white;

    public Color FogColor
    {
        get
        {
            return this.mFogColor;
        }
        set
        {
            this.mFogColor = value;
            RenderSettings.fogColor = mFogColor;
        }
    }
    [SerializeField]
    private float mFogDensity = 1f;
    public float FogDensity
    {
        get
        {
            return this.mFogDensity;
        }
        set
        {
            this.mFogDensity = value;
            RenderSettings.fogDensity = mFogDensity;
        }
    }

    [SerializeField]
    private float mStart = 1.14f;

    public float FogStart
    {
        get
        {
            return this.mStart;
        }
        set
        {
            this.mStart = value;
            RenderSettings.fogStartDistance = mStart;
        }
    }
    [SerializeField]
    private float mEnd = 2.0f;

    public float FogEnd
    {
        get
        {
            return this.mEnd;
        }
        set
        {
            this.mEnd = value;
            RenderSettings.fogEndDistance = mEnd;
        }
    }
    [SerializeField]
    private FogMode mFogMode = FogMode.Linear;

    public FogMode FogMode
    {
        get
        {
            return this.mFogMode;
        }
        set
        {
            this.mFogMode = value;
            RenderSettings.fogMode = mFogMode;
        }
    }

    void Start()
    {
        RenderSettings.fog = mOpen;
        RenderSettings.fogColor = mFogColor;
        RenderSettings.fogDensity = mFogDensity;
        RenderSettings.fogStartDistance = mStart;
        RenderSettings.fogEndDistance = mEnd;
        RenderSettings.fogMode = mFogMode;
    }
    void Update()
    {
        if (RenderSettings.fog != mOpen)
        {
            RenderSettings.fog = mOpen;
        }
        if (RenderSettings.fogColor != mFogColor)
        {
            RenderSettings.fogColor = mFogColor;
        }
        if (RenderSettings.fogMode != mFogMode)
        {
            RenderSettings.fogMode = mFogMode;
        }
        // Linear fog reads the start and end distances, while the other modes read density. So
        // only the settings the current mode uses are enforced; in Exponential mode, for example,
        // a changed start distance is left alone.
        if (FogMode == FogMode.Linear)
        {
            if (RenderSettings.fogStartDistance != mStart)
            {
                RenderSettings.fogStartDistance = mStart;
            }
            if (RenderSettings.fogEndDistance != mEnd)
            {
                RenderSettings.fogEndDistance = mEnd;
            }
        }
        else
        {
            if (RenderSettings.fogDensity != mFogDensity)
            {
                RenderSettings.fogDensity = mFogDensity;
            }
        }
    }
}
