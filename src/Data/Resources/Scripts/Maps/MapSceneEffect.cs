/*
 * On Start, configures scene fog through the attached PropertyFog: the first of five fixed colors,
 * density 1, exponential mode, start 1.4 and end 2. When destroyed, it switches the global fog off
 * again.
 */
using UnityEngine;

public class MapSceneEffect : MonoBehaviour 
{
    [SerializeField]
    PropertyFog fog;
    Color[] colorF;
    void Start()
    {

        colorF = new Color[5];
        colorF[0] = new Color(185f / 255f, 156f / 255f, 1f);
        colorF[1] = new Color(29f / 255f, 193f / 255f, 227f / 255f);
        colorF[2] = new Color(35f / 255f, 158f / 255f, 224f / 255f);
        colorF[3] = new Color(220f / 255f, 105f / 255f, 163f / 255f);
        colorF[4] = new Color(253f / 255f, 196f/255f, 103f / 255f);

        if (fog != null)
        {
            fog.FogColor = colorF[0];
            fog.FogDensity = 1f;
            fog.FogMode = FogMode.Exponential;
            fog.Open = true;
            fog.FogStart = 1.4f;
            fog.FogEnd = 2f;
        }
    }
    void OnDestroy()
    {
        if (fog != null)
        {
            fog.Open = false;
        }
    }
}
