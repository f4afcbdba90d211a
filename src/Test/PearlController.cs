/*
 * Runs the pearl map-gold object. It is loaded once, keeps a wood marker parented to the main
 * camera and a second marker on the sea, and each frame toggles both from map-gold data, the
 * current island and the user's money. Tapping the sea marker sets goToPearl, which Update turns
 * into a camera move to the map-gold view; backToIsland drives the move back. While hidden, the
 * object sits 200 units off on each axis, and it returns to its start position on entry.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PearlController : MonoBehaviour
{
    public Miners[] miners;

    #region Variable
    private Camera mainCrma;
    public GameObject wood;
    public GameObject woodOnsea;
    public ParticleSystem particle;
    #endregion

    #region Mgr
    private RaycastHit objHit;
    private Ray ray;
    #endregion

    #region Asset
    private static GameAssetRequest request;
    #endregion

    #region Reference
    private Transform woodGold;
    #endregion

    #region Propery
    private Vector3 mWoodGoldHeight;
    /// <summary>
    /// Setter only: value 1 gives the original position and full scale, and value 0 lowers by 0.01
    /// and shrinks to 0.8. Example: 0.5 lowers by 0.005 and scales to 0.9.
    /// </summary>
    public float woodGoldHight
    {
        set
        {
            woodGold.localPosition = mWoodGoldHeight - Vector3.up * 0.01f * (1 - value);
            woodGold.localScale = Vector3.one - Vector3.one * 0.2f * (1 - value);
        }
    }
    #endregion

    #region Private Variable
    private Vector3 initPosition;
    #endregion

    #region Public Variable
    public static bool backToIsland;
    private static bool mGoTopearl;
    #endregion

    #region Propery
    public static bool goToPearl
    {
        get { return mGoTopearl; }
        set { mGoTopearl = value; }
    }
    #endregion

    public static PearlController pearl = null;
    public static IEnumerator Init()
    {
        // Waits for the guide to finish (guide 0) before loading; later calls reuse the existing
        // instance and only refresh the miners.
        while (Global.userData.guide != 0)
            yield return null;

        if (pearl == null)
        {
            request = GameAssets.LoadAsync<GameObject>("MapGold/Shanbei");
            yield return request;

            pearl = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<PearlController>();            
        }
        pearl.ChangeMinersStatus();
    }

    void Awake()
    {
        // Recorded before the 200-unit offset below, so Update can restore it when the player
        // enters map gold.
        initPosition = transform.position;
        backToIsland = false;
        goToPearl = false;
        // The prefab fields are replaced by their instances. The wood copy is parented to the
        // camera so it follows the view, and its first child is the part woodGoldHight moves.
        wood = Instantiate(wood) as GameObject;
        mainCrma = Global.camera.cameraComponent;
        wood.transform.SetParent(mainCrma.transform);
        woodGold = wood.transform.GetChild(0);
        mWoodGoldHeight = woodGold.localPosition;
        
        woodOnsea = Instantiate(woodOnsea) as GameObject;
        gameObject.transform.position += Vector3.one * 200;
    }

    private int ID_digging = -1;
    void Update()
    {
        if (transform.gameObject.activeInHierarchy)
        {
            if (Global.camera.status == CameraStatus.ToMapgold)
                goToPearl = false;

            if (Global.camera.status == CameraStatus.ToIsland)
                backToIsland = false;

            if (goToPearl && !Global.busy && MapGoldData.requestSuccess)
            {
                if (Global.camera.status == CameraStatus.Island || Global.camera.status == CameraStatus.Play)
                {
                    StartCoroutine(GoToMapGold());
                    transform.position = initPosition;
                }
            }

            if (backToIsland && Global.camera.status == CameraStatus.Mapgold)
                CoroutineProxy.Start(BackToIsland());

            if (Global.camera.isPlayOrIsland && !Global.busy && Input.GetMouseButtonDown(0) && !Global.isFindingNewIsland)
            {
                ray = mainCrma.ScreenPointToRay(Input.mousePosition);
                // Only a hit within 100 units on the sea marker's first child counts as a tap on
                // it.
                if (Physics.Raycast(ray, out objHit, 100))
                    if (objHit.collider.transform == woodOnsea.transform.GetChild(0))
                        goToPearl = true;
            }
        }

        // Both markers stay hidden until the current island reaches the mine's opening island, and
        // while a new island is being searched. The sea marker appears when the mine is full or
        // the upgrade is affordable, and only below max level. The camera marker shows whenever
        // the island condition holds.
        if (UIMapGold.mapGoldData != null && Global.islandData.islandId >= UIMapGold.mapGoldData.openIslandId)
        {
            if (!Global.isFindingNewIsland)
            {
                if (UIMapGold.mapGoldData.curMoney == UIMapGold.mapGoldData.maxGold || Global.userData.money >= UIMapGold.mapGoldData.levelupCost)
                {
                    if (UIMapGold.mapGoldData.levelNow < UIMapGold.mapGoldData.levelMax)
                    {
                        woodOnsea.gameObject.SetActive(true);
                        woodOnsea.GetComponent<Animator>().SetTrigger("Toplay");
                    }
                    else
                        woodOnsea.gameObject.SetActive(false);

                    wood.SetActive(true);
                }
                else
                {
                    woodOnsea.gameObject.SetActive(false);
                    wood.SetActive(true);
                }
            }
            else
            {
                woodOnsea.gameObject.SetActive(false);
                wood.SetActive(false);
            }
        }
        else
        {
            woodOnsea.gameObject.SetActive(false);
            wood.SetActive(false);
        }

        if (woodOnsea.gameObject.activeSelf)
        {
            // The animator's To parameter follows the camera: 2 while moving to Play, 1 at Island.
            if (Global.camera.status == CameraStatus.ToPlay)
                woodOnsea.GetComponent<Animator>().SetInteger("To", 2);

            if (Global.camera.status == CameraStatus.Island)
                woodOnsea.GetComponent<Animator>().SetInteger("To", 1);
        }

        // Digging effects run only in the map-gold view with a built mine (level not 0) that is
        // not full; the old sound id is stopped before a new loop starts.
        if (MapGoldData.requestSuccess && UIMapGold.mapGoldData.curMoney < UIMapGold.mapGoldData.maxGold && UIMapGold.mapGoldData.levelNow != 0)
            if (Global.camera.status == CameraStatus.Mapgold)
            {
                if ( !particle.isPlaying)
                {
                    particle.Play();

                    AudioPlayer.Stop(ID_digging);
                    ID_digging = AudioPlayer.Play(new AudioParms("Digging.mp3").Loop()); 
                }
            }
            else
            {
                if (particle.isPlaying)
                {
                    particle.Stop();
                    AudioPlayer.Stop(ID_digging);
                }
            }
    }

    IEnumerator GoToMapGold()
    {
        // Global.locked is held for the whole transition; from Play the camera passes through
        // Island first.
        Global.locked = true;
        yield return UIMapGold.Initialize();
        if (Global.camera.status == CameraStatus.Play)
            yield return Global.camera.Play(CameraStatus.Island);

        yield return Global.camera.Play(CameraStatus.Mapgold);
        Global.locked = false;
        wood.GetComponent<Animator>().SetTrigger("show");
    }
    IEnumerator BackToIsland()
    {
        wood.GetComponent<Animator>().SetTrigger("hide");
        yield return Global.camera.Play(CameraStatus.Island);

        // Moves the object back out of view once the camera has returned, then waits for the
        // map-gold popup to close before destroying its UI.
        gameObject.transform.position += Vector3.one * 200;
        while (UIMapGold.popVisible)
            yield return null;
        if (UIMapGold.uiMapGold != null)
            Destroy(UIMapGold.uiMapGold.gameObject);

    }

    public void ShowPearl(bool show)
    {
        transform.gameObject.SetActive(show);
    }

    public void ChangeMinersStatus()
    {
        if (MapGoldData.requestSuccess)
        {
            // Miners stop when the mine is full or at level 0 and work otherwise; nothing changes
            // until the map-gold request has succeeded.
            if (UIMapGold.mapGoldData.curMoney >= UIMapGold.mapGoldData.maxGold || UIMapGold.mapGoldData.levelNow == 0)
            {
                foreach (var miner in miners)
                {
                    miner.isWork = false;
                }
            }
            else
            {
                foreach (var miner in miners)
                {
                    miner.isWork =true;
                }
            }
        }
    }
    public void PlayMinersLevelUp()
    {
        AudioPlayer.Play("UpgradeBuy.mp3");
        EventCenter.Invoke("StarFly", transform.GetChild(0).position + Vector3.up * 0.02f);
        foreach (var miner in miners)
        {
            miner.PlayLevelUpParticle();
        }
    }
}
