/*
 * Renders each pet id through its own camera into a RenderTexture, so UI can show the pet as a
 * texture. One shared draw camera can show a pet enlarged instead. NewPet lazily creates the
 * camera from a prefab, its PetShow and its texture, and caches all three by id. getPetShow and
 * DrawPet both call it before posing the pet. Static dictionaries and a single instance created by
 * Init hold this state until a Logout event destroys the instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetCameraController : MonoBehaviour
{
    /// <summary>
    /// Set by Init and cleared on logout; DrawPet, HideDraw and PlayMotion return early while it is
    /// null.
    /// </summary>
    private static PetCameraController cameracontroller;
    //每个id的宠物都有只属于自己的相机，相机摄像着宠物，
    //然后将宠物图像渲染为texture，操作宠物实质上是在操作有宠物有关的相机
    private static Dictionary<int, GameObject> petCameras;//不同的宠物相机
    /// <summary>
    /// Holds the PetShow found on each id's camera object, which owns the instantiated model.
    /// </summary>
    private Dictionary<int, PetShow> pets;
    private static Dictionary<int, Texture> petTextures;
    //当需要放大显示宠物时，专门给一个相机用来显示宠物，这个相机用完就隐藏
    private Camera drawCam;
   
    private static int count;//记录第几个造出的宠物，以便相机在镜头外不会照到其它宠物，重启游戏清0
    private static GameObject prefab;

    public static bool isInit
    {
        get
        {
            return cameracontroller != null;
        }
    }

    /// <summary>
    /// Awake resets the static caches, so a controller recreated after logout starts with count 0
    /// and no cameras. The rig moves 1000 units up, away from the scene, under a shared /Pet root.
    /// </summary>
    void Awake()
    {
        count = 0;
        petCameras = new Dictionary<int, GameObject>();
        pets = new Dictionary<int, PetShow>();
        petTextures = new Dictionary<int, Texture>();
        transform.position = Vector3.up * 1000;
        var parent = GameObject.Find("/Pet");
        if (parent == null)
        {
            parent = new GameObject("Pet");
            parent.transform.position = Vector3.zero;
            parent.transform.localScale = Vector3.one;
            parent.transform.eulerAngles = Vector3.zero;
        }
        transform.SetParent(parent.transform, true);

        // The draw camera clears only depth and has depth 2, so it draws over cameras with lower
        // depth. It stays disabled until DrawPet.
        var draw = new GameObject("draw");
        drawCam = draw.AddComponent<Camera>();
        drawCam.clearFlags = CameraClearFlags.Depth;
        drawCam.depth = 2;
        draw.transform.eulerAngles = new Vector3(8.2f, 0, 0);
        draw.transform.SetParent(transform, true);
        drawCam.enabled = false;

        EventCenter.AddListener("Logout", OnLogout);
    }

    //断线之后 重新登陆则重新来过
    void OnLogout(object obj)
    {
        // After this, the next Init creates a fresh instance whose Awake rebuilds the static
        // dictionaries.
        EventCenter.RemoveListener("Logout", OnLogout);

        Destroy(cameracontroller.gameObject);
        cameracontroller = null;
    }

    public static void Init()
    {
        if (cameracontroller == null)
        {
            var go = new GameObject("PetCameraController");
            cameracontroller = go.AddComponent<PetCameraController>();
        }
    }

    /// <summary>
    /// Creates the render target and camera for id and registers them; Dictionary.Add throws for an
    /// id already present, so NewPet checks first. Anti-aliasing is 1 sample on iPhone and 4
    /// elsewhere.
    /// </summary>
    void AddPet(int id, bool isLarge)
    {
        RenderTexture rt;
        if (isLarge)
        {
            rt = new RenderTexture(512, 512, 24);
        }
        else
        {
            rt = new RenderTexture(512, 512, 24);
        }
        if (Utils.IsIPhone())
        {
            rt.antiAliasing = 1;
        }
        else
        {
            rt.antiAliasing = 4;
        }
        rt.name = "PetCamera" + count;
        if (prefab == null)
        {
            prefab = Resources.Load<GameObject>("Prefabs/Pet/PetCamera");
        }
        var petCamera = (GameObject)Instantiate(prefab);
        petCamera.transform.SetParent(transform, false);
        petCamera.name = "PetCamera" + count;
        petCamera.transform.localScale = Vector3.one;
        // Example: the third camera created (count 2) sits at local x 60.
        petCamera.transform.localPosition = new Vector3(30 * count, 0, 0);
        petCamera.GetComponent<Camera>().targetTexture = rt;
        petCameras.Add(id, petCamera);
        count++;
    }

    /// <summary>
    /// Ensures the camera exists, enables it, resets the pet to its texture pose with no offset and
    /// plays idle, then returns the cached texture. It reads cameracontroller without a null check,
    /// so Init must have run.
    /// </summary>
    public static Texture getPetShow(int id, bool isLarge = false)
    {
        NewPet(id, isLarge);
        petCameras[id].SetActive(true);
        petCameras[id].GetComponent<Camera>().enabled = true;
        cameracontroller.pets[id].ResetPetPost(false, Vector3.zero);
        PlayMotion(id, motionType.idle);
        return petTextures[id];
    }

    /// <summary>
    /// 使用主绘制的相机显示宠物
    /// </summary>
    /// <param name="id"></param>
    /// <param name="showTailEffect">是否开启宠物尾部特效，在宠物详情界面，为了防止频繁加载和移除，故用bool控制</param>
    /// <param name="offest">偏移量</param>
    public static void DrawPet(int id, bool showTailEffect = false, Vector3 offest = default(Vector3))
    {
        if (cameracontroller == null)
        {
            return;
        }
        NewPet(id, false);
        var petCam = petCameras[id].transform;
        // Puts the draw camera 8 units back along the pet camera's forward direction. The pet
        // camera stays active but is disabled, so only the draw camera renders the pet.
        cameracontroller.drawCam.transform.position = petCam.position - (petCam.forward * 8);
        petCam.gameObject.SetActive(true);
        petCam.GetComponent<Camera>().enabled = false;
        cameracontroller.pets[id].ResetPetPost(true, offest);
        cameracontroller.drawCam.enabled = true;

        if (showTailEffect)
        {
            cameracontroller.pets[id].ShowTailEffect();
        }
    }

    /// <summary>
    /// 隐藏绘制相机
    /// </summary>
    /// <param name="anim">是否显示动画</param>
    public static void HideDraw(bool anim)
    {
        if (cameracontroller == null)
        {
            return;
        }
        // With anim false the draw camera turns off at once; with anim true it stays enabled and
        // only each cached pet's tail effect is destroyed.
        if (!anim)
        {
            cameracontroller.drawCam.enabled = false;
            return;
        }
        foreach (var pet in cameracontroller.pets.Values)
        {
            pet.DestoryTailEffect();
        }
    }

    private static void NewPet(int id, bool isLarge)
    {
        // Returns before Awake has created the dictionaries.
        if (petCameras == null)
        {
            return;
        }
        //查看这条鱼是否已经创建过rendertexture相机
        if (petCameras.ContainsKey(id))
        {
            var petCamera = petCameras[id];
            var ht = petCamera.GetComponent<Camera>().targetTexture.height;
            //如果要求大尺寸 且 已有的是小图获取小尺寸 则重新分配尺寸
            if (isLarge && ht == 256 || !isLarge && ht == 512)
            {
                ResetImgSize(petCameras[id].GetComponent<Camera>(), isLarge);
                petTextures[id] = petCameras[id].GetComponent<Camera>().targetTexture;
            }
            return;
        }
        // The order matters: SetPetShow reads the targetTexture that AddPet assigned and returns
        // it for the cache.
        cameracontroller.AddPet(id, isLarge);
        var go = petCameras[id];
        cameracontroller.pets.Add(id, go.GetComponent<PetShow>());
        var tex = cameracontroller.pets[id].SetPetShow(id, go);
        petTextures.Add(id, tex);
    }
    /// <summary>
    /// Large means 512 pixels square, small means 256, both with a 24-bit depth buffer.
    /// </summary>
    private static void ResetImgSize(Camera cam, bool isLarge)
    {
        if (isLarge)
        {
            cam.targetTexture = new RenderTexture(512, 512, 24);
        }
        else
        {
            cam.targetTexture = new RenderTexture(256, 256, 24);
        }
    }

    //睡觉
    public static void ResetCameraState()
    {
        if (petCameras == null)
        {
            return;
        }
        // Deactivating a camera object also hides its pet, which SetPetShow parents under that
        // camera.
        foreach (var p in petCameras.Values)
        {
            p.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the overload above, this one reads petCameras without a null check, so Awake must
    /// have run.
    /// </summary>
    public static void ResetCameraState(int id)
    {
        if (petCameras.ContainsKey(id))
        {
            petCameras[id].SetActive(false);
        }
    }

    public static void PlayMotion(int id, motionType type)
    {
        // Skips when the controller is missing, the id has no PetShow, or the model is gone or
        // inactive.
        if (cameracontroller == null || !cameracontroller.pets.ContainsKey(id) || cameracontroller.pets[id].pet == null || !cameracontroller.pets[id].pet.gameObject.activeSelf)
        {
            return;
        }
        var pet = cameracontroller.pets[id].pet;
        switch (type)
        {
            case motionType.idle:
                pet.PlayIdleMotion();
                break;
            case motionType.swim:
                pet.PlaySwimMotion();
                break;
            case motionType.happy:
                pet.PlayHappyMotion();
                break;
            case motionType.special:
                pet.PlaySpecialMotion();
                break;
        }
    }
}
/// <summary>
/// 宠物待机动画
/// </summary>
public enum motionType
{
    idle,    // 待机
    swim,    // 游泳
    happy,   // 开心
    special  // 特殊动作
}
