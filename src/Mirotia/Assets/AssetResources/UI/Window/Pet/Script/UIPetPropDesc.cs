/*
 * Shows one shared popup that describes a pet property. Show loads and instantiates the popup
 * prefab on first use; the instance's Awake registers it as the shared instance and hides it.
 * ShowPanel then places the popup below the given rect. While the popup is active, Update grows
 * its scale from zero to full in about a quarter second. Any left click hides it. PetCarryEffect
 * is sent false when the popup opens and true when it closes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIPetPropDesc : MonoBehaviour
{
    static UIPetPropDesc _propDesc;
    static GameAssetRequest _request;

    [SerializeField]
    Text _content;
    RectTransform trans;

    float _delta;

    void Awake()
    {
        _propDesc = this;
        this.gameObject.SetActive(false);
        trans = this.transform as RectTransform;
        trans.localScale = Vector3.zero;
    }

    public static IEnumerator Show(RectTransform trans, string desc)
    {
        yield return Initialize();
        yield return _propDesc.ShowPanel(trans, desc);
    }

    static IEnumerator Initialize()
    {
        if (null != _propDesc)
            yield break;

        _request = GameAssets.LoadAsync<GameObject>("Pet/UI_PetPropDesc");
        yield return _request;
        Instantiate(_request.asset);
    }

    IEnumerator ShowPanel(RectTransform rect, string desc)
    {
        EventCenter.Invoke("PetCarryEffect", false);
        gameObject.SetActive(true);

        _content.text = desc;
        // Waits one frame so the new text's layout updates the rect width before the pivot is
        // computed from it.
        yield return null;

        // The pivot sits 52 units from the left edge, so a 260-wide panel gets pivot x 0.2.
        trans.pivot = new Vector2(52f / trans.rect.width, 1f);
        trans.position = rect.position;
        trans.anchoredPosition += new Vector2(0, -35);
        trans.localScale = Vector3.zero;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            gameObject.SetActive(false);
            trans.localScale = Vector3.zero;
            EventCenter.Invoke("PetCarryEffect", true);
            return;
        }
        if (trans.localScale.x >= 1)
            return;
        _delta = Time.deltaTime * 4;
        trans.localScale += new Vector3(_delta, _delta, _delta);
        if (trans.localScale.x > 1)
            trans.localScale = Vector3.one;
    }

    void OnDestroy()
    {
        _request.Unload();
        _propDesc = null;
    }
}
