/*
 * Animates roads being built on the big map by changing their materials. BuidRoad takes the road
 * for a 1-based island id from RoadS and reads start value, end value and direction from the
 * RoadsRootChildren on that road's parent in the map's RoadSAndSceneSRoot. Each frame it moves the
 * material's "_Range" toward the end value with rising speed, and loops a build sound until the
 * end value is passed. ChangeShader swaps the same road's shader to the serialized fadeShader.
 * Awake caches the map from MapManager, so that manager must exist first.
 */
using UnityEngine;
using System.Collections;

public class RoadsRoot : MonoBehaviour
{
    Map mMap;
    GameObject[] mRoadS;
    GameObject[] mSceneS;

    public GameObject[] RoadS
    {
        get
        {
            return mRoadS;
        }
        set
        {
            mRoadS = value;
        }
    }

    public GameObject[] SceneS
    {
        get
        {
            return mSceneS;
        }
    }

    [SerializeField]
    Shader fadeShader;

    public void ChangeShader(int islandId)
    {
        // Reading .material gives this renderer its own material instance, so the change affects
        // only this road.
        Material m = RoadS[islandId - 1].GetComponent<MeshRenderer>().material;
        m.shader = fadeShader;
    }

    public IEnumerator BuidRoad(int islandId)
    {
        int buidRoadAudio = AudioPlayer.Play(new AudioParms("NewIslandBuildRoad.mp3").Loop());
        float speed = 0.05f;
        // The acceleration steps are scaled by 60 / TargetFrameRate so the build takes about as
        // long at any frame rate. At 60 fps a = 0.0001 and mA = 0.001; at 30 fps both double.
        float a = 0.0001f * (60.0f / Config.TargetFrameRate);
        float mA = 0.001f * (60.0f / Config.TargetFrameRate);
        Material m = RoadS[islandId - 1].GetComponent<MeshRenderer>().material;
        RoadsRootChildren rrc = mMap.RoadSAndSceneSRoot.RoadS[islandId - 1].transform.parent.GetComponent<RoadsRootChildren>();

        // RoadsProperty is indexed relative to the group's StartIslandNO. For islandId 5 and
        // StartIslandNO 3, entry 1 is used: x is the start range, y the end range, z the
        // direction.
        float startValue = rrc.RoadsProperty[islandId - 1 - rrc.StartIslandNO].x;
        float endValue = rrc.RoadsProperty[islandId - 1 - rrc.StartIslandNO].y;
        int direction = (int)rrc.RoadsProperty[islandId - 1 - rrc.StartIslandNO].z;

        m.SetFloat("_Range", startValue);
        m.SetFloat("_Direction", direction);
        // Direction 1 lowers _Range, and 0 raises it. Any other value skips the loop, so the sound
        // stops at once.
        switch (direction)
        {
            case 1:
                while (m.GetFloat("_Range") > endValue)
                {
                    // Speed grows by mA each frame and mA grows by a. At 60 fps the speed goes
                    // 0.05 → 0.051 → 0.0521, so the reveal speeds up.
                    speed += mA;
                    mA += a;
                    float range = m.GetFloat("_Range") - Time.deltaTime * speed;
                    m.SetFloat("_Range", range);
                    yield return 0;
                }
                break;
            case 0:
                while (m.GetFloat("_Range") < endValue)
                {
                    speed += mA;
                    mA += a;
                    float range = m.GetFloat("_Range") + Time.deltaTime * speed;
                    m.SetFloat("_Range", range);
                    yield return 0;
                }
                break;
        }
        AudioPlayer.Stop(buidRoadAudio);
    }

    void Awake()
    {
        // Cached once; BuidRoad depends on it through RoadSAndSceneSRoot.
        mMap = MapManager.Instance.map;
    }

    void OnDestroy()
    {
        mRoadS = null;
        mSceneS = null;
        fadeShader = null;
    }
}
