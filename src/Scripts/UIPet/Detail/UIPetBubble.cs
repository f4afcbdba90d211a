/*
 * Animates one pooled bubble image that drifts upward while fading, then returns itself to its
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPetBubble : MonoBehaviour
{
    RectTransform trans;
    Image img;
    ObjectPool pool;
    Vector2 speed;
    Color c;

    Vector2 anchor
    {
        get
        {
            return trans.anchoredPosition;
        }
        set
        {
            trans.anchoredPosition = value;
        }
    }

    void Awake()
    {
        trans = transform as RectTransform;
        img = GetComponent<Image>();
    }

    /// <summary>
    /// Reparents the bubble beside rect at a random scale of 0.1–0.5. It gets a random velocity of
    /// ±15 horizontally and 70–90 upward in anchored units per second, and starts at rect's
    /// position offset within a radius of 100.
    /// </summary>
    public void Init(ObjectPool pool, RectTransform rect)
    {
        transform.SetParent(rect.parent);
        transform.localScale = Vector3.one * Random.Range(0.1f, 0.5f);

        this.pool = pool;
        speed = new Vector2(Random.Range(-15f, 15f), Random.Range(70f, 90f));

        c = Color.white;
        // White is dimmed to 0.2 while the pet panel is masked, matching MaskAll. Alpha is then
        // set to 0.8–1.
        if (UIPet.isMask)
            c *= 0.2f;
        c.a = Random.Range(0.8f, 1);
        img.color = c;

        transform.position = rect.position;
        anchor += Random.insideUnitCircle * 100;
    }

    void Update()
    {
        anchor += speed * Time.deltaTime;
        c = img.color;
        // Alpha falls 0.4 per second, so a bubble at alpha 1 lasts 2.5 s and rises about 175–225
        // units. At zero or below it is recycled instead of drawn.
        c.a -= Time.deltaTime * 0.4f;
        if (c.a <= 0)
        {
            pool.Recycle(gameObject);
            return;
        }
        img.color = c;
    }
}
