/*
 * Shows a helper character on the map views and hides it elsewhere by setting two animator flags
 * each frame. Init loads the prefab once through GameAssets and creates the single instance,
 * unless the current island id is at least islandIdToDestroy. Update destroys the instance once
 * the island id reaches that threshold, and OnDestroy releases the load request. ShowSelect maps
 * the UI and camera state to a Scene value, canShow allows only certain islands per scene, and
 * Click opens the assistant UI only while a show flag is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SharkAssistant : MonoBehaviour
{

    public static SharkAssistant mInstance;

    public Animator animator;
    /// <summary>
    /// Kept static so OnDestroy can release the asset; it holds the request from the Init call that
    /// did the loading.
    /// </summary>
    private static GameAssetRequest request;
    private static readonly int islandIdToDestroy = 100;

    /// <summary>
    /// 进游戏初始化
    /// </summary>
    /// <returns></returns>
    protected internal static IEnumerator Init()
    {
        if (Global.islandData.islandId >= islandIdToDestroy) yield break;
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Main/SharkAssistant");
            yield return request;//加载进度主要靠它，我决定在这里进行加载
            mInstance = Instantiate(request.asset as GameObject).GetComponent<SharkAssistant>();
        }
    }


    void Update()
    {
        // Outside the Playing state, or while guide is non-zero, nothing changes and the animator
        // keeps its last flags.
        if (Global.gameStatus != GameStatus.Playing || Global.userData.guide != 0) return;
        if (Global.islandData.islandId >= islandIdToDestroy)
            Destroy();

        if (!canShow())
        {
            animator.SetBool("Show1", false);
            animator.SetBool("Show", false);
            return;
        }


        // Any one of these UI or camera states hides the character.
        if ((!Global.mainUIVisible && Global.camera.status != CameraStatus.Map && !UIPet.active)
            || UIIslandUpgrade.visible
            || Global.camera.focusing
            || (Global.isPopup && Global.camera.status != CameraStatus.Mapgold && !UIPet.active)
            || (ShowSelect() == Scene.none)
            || UIAssistant.visible
            || UIPetDetail.isShowing
            || MapShipGuide.isGuiding
            || Global.isFindingNewIsland)
        {
            animator.SetBool("Show1", false);
            animator.SetBool("Show", false);
            return;
        }
        transform.SetAsLastSibling();

        // Show1 is used on the map views and the pet screen and Show elsewhere, and only one of
        // them is true at a time.
        if (Global.camera.status == CameraStatus.Mapgold || Global.camera.status == CameraStatus.Map || UIPet.active)
        {
            animator.SetBool("Show", false);
            animator.SetBool("Show1", true);
        }
        else
        {
            animator.SetBool("Show1", false);
            animator.SetBool("Show", true);
        }
        // The parent follows the pet UI: the popup canvas while it is open, and the under-UI
        // canvas otherwise.
        if (UIPet.active)
            transform.SetParent(Global.canvas.popup.adaptive, false);
        else
            transform.SetParent(Global.canvas.underUI.adaptive, false);
    }

    bool canShow()
    {
        // The map view allows only island 2 and the gold map view only islands below 4; every
        // other case returns false.
        switch (ShowSelect())
        {
            case Scene.playOrIsland:
                return false;
            case Scene.map:
                return Global.islandData.islandId == 2;
            case Scene.mapGold:
                return Global.islandData.islandId < 4;
            case Scene.UIPet:
                return false;
        }
        return false;
    }

    public void Click()
    {
        // Ignored while input is locked, the camera is focusing, the wheel or the pet guide is
        // running, or both show flags are off.
        if (Global.locked || Global.camera.focusing || Wheel.playing || PetGuide.isGuiding || (!animator.GetBool("Show") && !animator.GetBool("Show1")))
            return;
        StartCoroutine(UIAssistant.Init());
    }
    public enum Scene
    {
        map,
        playOrIsland,
        UIPet,
        mapGold,
        none
    }
    // 显示场景控制器
    public Scene ShowSelect()
    {
        // The pet UI takes priority over the camera state.
        if (UIPet.active)
            return Scene.UIPet;
        if (Global.camera.status == CameraStatus.Map)
            return Scene.map;
        if (Global.camera.status == CameraStatus.Mapgold)
            return Scene.mapGold;
        return Scene.none;
    }
    /// <summary>
    /// 在完成其工作后销毁
    /// </summary>
    private void Destroy()
    {
        // Clears mInstance so a later Init can create a new instance, and removes the UIAssistant
        // model if there is one.
        if (mInstance != null)
        {
            Destroy(gameObject);
            mInstance = null;
        }
        if (UIAssistant.mModel != null)
            Destroy(UIAssistant.mModel.gameObject);
    }
    void OnDestroy()
    {
        request.Unload();
    }
}
