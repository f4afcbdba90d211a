/*
 * Shows a recall reward's items as icon and count pairs under a given transform. Show loads and
 * instantiates the prefab on first use and fills the slots from the reward data. It then reparents
 * the instance to target, resets its local position and rotation, scales it to 1.3 and activates
 * contain. Hide deactivates contain and keeps the instance. Destroy removes the instance, and
 * OnDestroy clears the static reference so the next Show loads the prefab again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class RecallActivityReward : MonoBehaviour
{
    // Load prefab
    static GameAssetRequest request;

    // Icon
    [SerializeField]
    UnityEngine.UI.Image[] icons;
    // Count
    [SerializeField]
    Text[] texts;
    // GameObject that contain this windows
    [SerializeField]
    GameObject contain;

    void Start()
    {
    }

    static RecallActivityReward Instance = null;
    #region OnDestroy
    void OnDestroy()
    {
        Instance = null;
        request.Unload();
    }
    #endregion

    // Update is called once per frame
    void Update()
    {

    }

    public static IEnumerator Show(Transform target, RecallReward data)   //just show
    {
        if (Instance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Recall/RecallActivityReward");
            yield return request;
            GameObject go = Instantiate(request.asset as GameObject) as GameObject;
            Instance = go.transform.GetComponent<RecallActivityReward>();
        }
        Instance.Init(data);
        Instance.transform.SetParent(target);
        Instance.transform.localPosition = Vector3.zero;
        Instance.transform.localEulerAngles = Vector3.zero;
        Instance.transform.localScale = Vector3.one * 1.3f;
        Instance.contain.SetActive(true);
    }

    /// <summary>
    /// Init reward show
    /// </summary>
    /// <param name="data">reward data</param>
    void Init(RecallReward data)
    {
        // An empty item list leaves the slots from the previous call unchanged.
        if (data.objects.Count <= 0)
        {
            return;
        }
        // Each item needs its own icon and text slot; every entry is cast to RecallRewardItem.
        for (int i = 0; i < data.objects.Count; i++)
        {
            icons[i].sprite = PropertyUtils.GetSprite(((RecallRewardItem) data.objects[i]).type);
            SetImageSize(icons[i]);
            texts[i].text = ((RecallRewardItem) data.objects[i]).number.ToString();
        }
    }

    /// <summary>
    /// Set image size
    /// </summary>
    /// <param name="image">image</param>
    void SetImageSize(Image image)
    {
        image.SetNativeSize();
        float height = 30;
        // Scales to a fixed height of 30 and keeps the aspect ratio: a native 60x40 sprite becomes
        // 45x30.
        float changeScale = 30 / image.rectTransform.rect.height;
        float width = image.rectTransform.rect.width * changeScale;

        image.rectTransform.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// static hide itself
    /// </summary>
    public static void Hide()
    {
        // Does nothing when no instance exists.
        if (Instance != null)
            Instance._hide();
    }

    /// <summary>
    /// Hide itself
    /// </summary>
    void _hide()
    {
        contain.SetActive(false);
    }

    /// <summary>
    /// Show itself
    /// </summary>
    void Show()
    {
        
    }

    /// <summary>
    /// Destory itrelf from memory
    /// </summary>
    public static void Destroy()
    {
        if (Instance != null)
        {
            if (Instance.gameObject != null)
            {
                Destroy(Instance.gameObject);
            }
        }
    }
}
