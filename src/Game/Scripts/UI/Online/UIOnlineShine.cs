/*
 * Animates a ring of star sprites that pop in and out around this image while isBright is true.
 * Awake builds the stars once, OnEnable hides them, and Update activates one hidden star every 15
 * frames, which Shine grows and then shrinks before deactivating it.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class UIOnlineShine : MonoBehaviour {

    [SerializeField]
    private Sprite star;
    private RectTransform[] stars;

    private bool bright = true;
    public bool isBright {
        get {
            return bright;
        }
        set {
            bright = value;
            GetComponent<Image>().color = bright ? new Color(0.8392157f, 0.8392157f, 0.8392157f) : Color.white;
        }
    }

    void Awake() {
        stars = new RectTransform[16];
        for (int i = 0; i < stars.Length; i++) {
            stars[i] = new GameObject().AddComponent<RectTransform>();
            stars[i].SetParent(transform);
            var img = stars[i].gameObject.AddComponent<Image>();
            img.sprite = star;
            img.SetNativeSize();
            // Sixteen stars are spaced every PI/8 (22.5 degrees) on a circle of radius 105, e.g. i
            // = 4 sits at (0, 105).
            stars[i].anchoredPosition = new Vector2(Mathf.Cos(i * Mathf.PI / 8f), Mathf.Sin(i * Mathf.PI / 8f)) * 105;
            img.gameObject.SetActive(false);
        }
    }

    void OnEnable() {
        HideAll();
    }

    void HideAll() {
        foreach (var item in stars) {
            item.localScale = Vector3.zero;
            item.gameObject.SetActive(false);
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (isBright && Time.frameCount % 15 == 0) {
            RectTransform target;
            // Without this return the loop below would never find an inactive star once all
            // sixteen are showing.
            if (System.Array.TrueForAll(stars, s => s.gameObject.activeInHierarchy)) return;
            do {
                target = stars[Random.Range(0, stars.Length)];
            } while (target.gameObject.activeInHierarchy);
            Shine(target);
        }
	}

    void Shine(RectTransform rect) {
        rect.localScale = Vector3.zero;
        // The random angle is added to the current rotation, so each reuse turns the star further.
        rect.eulerAngles += Vector3.forward * (Random.value * 360f);
        rect.gameObject.SetActive(true);
        // The star grows for 0.8 s and shrinks for 0.8 s, and only its deactivation at the end
        // makes it eligible to be picked again.
        HOTween.To(rect, 0.8f, new TweenParms()
            .Prop("localScale", Vector3.one)
            .Ease(EaseType.Linear)
            .OnComplete(() => { 
                HOTween.To(rect, 0.8f, new TweenParms()
                    .Prop("localScale", Vector3.zero)
                    .Ease(EaseType.Linear)
                    .OnComplete(() => {
                        rect.gameObject.SetActive(false);
                    }));
            }));
    }
}//class_end
