/*
 * Replaces the centre of a sliced Image with a separate mesh object placed under a scene object
 * named FillCenter, and turns the Image's own centre fill off while that mesh shows. The mesh
 * prefab is loaded from Resources by FillCenterType and coloured or textured once in Awake. Start
 * and each LateUpdate then keep it sized and placed over the Image's inner rect. A static list
 * tracks enabled instances, and when more than one is enabled, fill is switched off on all of
 * them. Awake removes the component unless the container exists and fillCenterEnable is true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FillCenter : MonoBehaviour {
    /// <summary>
    /// Created in the first Awake and shared by all instances. It holds the instances registered in
    /// OnEnable after Start.
    /// </summary>
    private static List<FillCenter> fillCenters;

    public FillCenterType type;
    public Color color;
    public Texture texture;
    public string identify = defaultIdentify;

    private bool mFillEnabled;
    private bool isStarted;
    private Image image;
    private Vector4 border;

    /// <summary>
    /// Cached results of the previous Fill. The zero scale and far-off position make the first Fill
    /// normally both resize and reposition.
    /// </summary>
    private Vector3 lossyScale = Vector3.zero;
    private Vector3 position = new Vector3(-10000, -10000, -10000);
    private Rect rect = new Rect();
    private Rect centerRect = new Rect();
    private GameObject center;

    /// <summary>
    /// Padding added to the mesh scale. Awake reweights it per axis according to which borders
    /// exist.
    /// </summary>
    private Vector2 scaleOffset = Vector2.one * 1.5f;
    private Vector3 positionOffset = Vector3.zero;

    private static Transform mContainer;
    /// <summary>
    /// The container is found by name and cached. While no such object exists it returns null, and
    /// the next call searches again.
    /// </summary>
    public static Transform container {
        get
        {
            if (mContainer == null) {
                GameObject containerObject = GameObject.Find("FillCenter");
                if (containerObject == null)
                    return null;
                mContainer = containerObject.transform;
            }
            return mContainer;
        }
    }

    private static bool fillCenterEnable = false;
    /// <summary>
    /// Prefab-material types have their shared material textured only once per type, and later
    /// instances of the same type skip that step.
    /// </summary>
    private static List<FillCenterType> settedTypes = new List<FillCenterType>();
    private static Dictionary<FillCenterType, GameObject> centerPrefabs = new Dictionary<FillCenterType, GameObject>();
    private static int identifyIncrement = 0;
    private static string defaultIdentify = "default";

    private void Awake() {
        if (fillCenters == null) {
            fillCenters = new List<FillCenter>();
        }

        if (container == null) {
            Object.Destroy(this);
            Debug.LogError("FillCenter container not found.");
            return;
        }

        if (!fillCenterEnable) {
            Object.Destroy(this);
            return;
        }

        // A blank identify, or one that trims to "default", becomes "default" plus a running
        // counter, for example default0 and then default1.
        if (string.IsNullOrEmpty(identify) || identify.Trim() == defaultIdentify) {
            identify = defaultIdentify + identifyIncrement++;
        }
        identify = identify.Trim();

        image = GetComponent<Image>();
        border = image.sprite.border;

        // When only one side of an axis has a border, the mesh is shifted 1.5 toward that side:
        // left only gives -1.5 and right only gives +1.5. Both sides or neither cancel to 0.
        positionOffset.x = (border.x == 0 ? 0 : -scaleOffset.x) + (border.z == 0 ? 0 : scaleOffset.x);
        positionOffset.y = (border.y == 0 ? 0 : -scaleOffset.y) + (border.w == 0 ? 0 : scaleOffset.y);

        // The scale padding per axis becomes 0 with no borders, 1.5 with both borders and 3 with
        // one border.
        scaleOffset.x *= (border.x == 0 && border.z == 0) ? 0 : (border.x != 0 && border.z != 0) ? 1 : 2;
        scaleOffset.y *= (border.y == 0 && border.w == 0) ? 0 : (border.y != 0 && border.w != 0) ? 1 : 2;
        
        center = InstantiateCenter(type);
        center.transform.SetParent(container, false);

        if (type == FillCenterType.Color) {
            MeshRenderer renderer = center.GetComponentInChildren<MeshRenderer>();
            renderer.material.color = color;
        }
        else {
            MeshRenderer renderer = center.GetComponentInChildren<MeshRenderer>();
            Material material = null;
            Texture _texture = null;
            // The Texture type uses an instance material with the assigned texture. Other types
            // use the prefab's shared material and its own texture.
            if (type != FillCenterType.Texture) {
                material = renderer.sharedMaterial;
                _texture = material.mainTexture;
                if (settedTypes.Contains(type)) {
                    _texture = null;
                }
                else {
                    settedTypes.Add(type);
                }
            }
            else {
                material = renderer.material;
                _texture = texture;
            }

            // Maps the sprite border into UV space so only the inner region shows. A 100-wide
            // texture with borders 20 and 30 gives offset 0.2 and scale 0.5.
            if (_texture != null)
            {
                Vector2 textureOffset = new Vector2();
                textureOffset.x = border.x / (_texture.width);
                textureOffset.y = border.y / (_texture.height);

                Vector2 textureScale = new Vector2();
                textureScale.x = (_texture.width - border.x - border.z) / (_texture.width);
                textureScale.y = (_texture.height - border.y - border.w) / (_texture.height);

                material.mainTexture = _texture;
                material.mainTextureOffset = textureOffset;
                material.mainTextureScale = textureScale;
            }
        }
        fillEnabled = true;
    }
    private void Start() {
        Fill();
        isStarted = true;
        // Start calls OnEnable itself because Unity's earlier OnEnable returned on isStarted, so
        // registration and the first activation happen here.
        OnEnable();
    }
    private void OnEnable() {
        if (!isStarted) return;

        if (center != null) {
            center.gameObject.SetActive(this.mFillEnabled);
        }

        // 只能有一个FillCenter生效。
        fillCenters.Add(this);
        // A second enabled instance turns fill off on every listed instance, earlier ones
        // included, and logs each path. The remaining instance is not turned back on when another
        // is disabled.
        if (fillCenters.Count > 1) {
            Debug.LogWarning("FillCenter can only active one at the same time. Current total count: " + fillCenters.Count);
            foreach (FillCenter fillCenter in fillCenters) {
                Debug.LogWarning(Utils.GetTransformPath(fillCenter.transform, true));
                fillCenter.fillEnabled = false;
            }
        }
        else {
            fillEnabled = true;
        }
    }
    private void OnDisable() {
        if (center != null) {
            center.gameObject.SetActive(false);
        }
		if (fillCenters != null) {
			fillCenters.Remove (this);
		}
    }
    private void OnDestroy() {
        if (center != null) {
            Object.Destroy(center);
        }
    }

    private void LateUpdate() {
        Fill();
    }
    private void Fill() {
        if (center == null) return;

        Rect targetRect = image.rectTransform.rect;
        Vector3 targetLossyScale = transform.lossyScale;
        Vector3 targetPosition = transform.position;

        bool resize = false;
        bool reposition = false;

        // The inner rect (rect minus the four borders) is only recomputed when the rect changes. A
        // size change triggers a resize and a centre change triggers a reposition.
        if (rect != targetRect) {
            Rect centerRect = new Rect(targetRect);
            centerRect.xMin += border.x;
            centerRect.xMax -= border.z;
            centerRect.yMin += border.y;
            centerRect.yMax -= border.w;

            resize = this.centerRect.width != centerRect.width || this.centerRect.height != centerRect.height;
            reposition = this.centerRect.center != centerRect.center;

            this.centerRect = centerRect;
        }

        resize = resize || lossyScale != targetLossyScale;
        // A scale change also repositions the mesh, since the inner centre's world point moves
        // with scale.
        reposition = reposition || position != targetPosition || lossyScale != targetLossyScale;

        if (resize) {
            Vector3 localScale = Vector3.forward;

            // The size is converted to canvas-local units and rounded after padding. Inner width
            // 200 with lossy scale 0.01, canvas scale 0.01 and padding 1.5 gives Round(201.5) =
            // 202.
            localScale.x = centerRect.width * targetLossyScale.x / Global.canvas.transform.localScale.x;
            localScale.y = centerRect.height * targetLossyScale.y / Global.canvas.transform.localScale.y;

            localScale.x = Mathf.Round(localScale.x + scaleOffset.x);
            localScale.y = Mathf.Round(localScale.y + scaleOffset.y);

            center.transform.localScale = localScale;
        }

        if (reposition) {
            // The inner centre goes from this object's local space to world space, then into the
            // canvas's local space, and the one-sided shift is added.
            Vector3 localPosition = Global.canvas.transform.InverseTransformPoint(transform.TransformPoint(centerRect.center));
            center.transform.localPosition = localPosition + positionOffset;
        }

        lossyScale = targetLossyScale;
        position = targetPosition;
        rect = targetRect;
    }

    private GameObject InstantiateCenter(FillCenterType type)
    {
        GameObject prefab;
        if (!centerPrefabs.TryGetValue(type, out prefab)) {
            prefab = Resources.Load<GameObject> ("Prefabs/FillCenter/" + type);
            centerPrefabs[type] = prefab;
        }
        return GameObject.Instantiate<GameObject> (prefab);
    }

    public bool fillEnabled {
        get {
            return this.mFillEnabled;
        }
        set {
            this.mFillEnabled = value;
            // Before Awake has created the mesh, only the flag changes. The mesh shows only when
            // this object itself is active and fill is on, and the Image's centre fill is the
            // inverse.
            if (center != null && image != null) {
                image.fillCenter = !mFillEnabled;
                center.gameObject.SetActive(gameObject.activeSelf && mFillEnabled);
            }
        }
    }
}
