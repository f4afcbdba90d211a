/*
 * Shows a "new pet" popup through a single lazily created instance. Show locks global input, loads
 * and instantiates the UI_NewPet prefab on first use and waits until no other popup is open. It
 * then fills in the pet's name and skill text, draws the pet model and opens the popup. OK waits
 * for pet data to finish loading, then either reports a bad network or hides the model and popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UINewPet : MonoBehaviour
{
    /// <summary>
    /// Set once the prefab is instantiated, so later calls skip loading.
    /// </summary>
    public static UINewPet Instance;
    private static GameAssetRequest request;
    public Text petName;
    public Text petSkillInfo;
    public Popup popup;
    private PetShow pet;

    public static IEnumerator Initialize()
    {
        if (Instance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("SmallFunction/UI_NewPet");
            yield return request;
            GameObject prefab = request.asset as GameObject;
            GameObject go = Instantiate(prefab);
            Instance = go.GetComponent<UINewPet>();
        }
    }
    public static IEnumerator Show(int petId)
    {
        // Input stays locked across the prefab load and the wait for other popups, and is released
        // only after the popup starts showing.
        Global.locked = true;
        yield return Initialize();
        while (Global.isPopup)
            yield return 0;
        Instance.ShowInternal(petId);
        Global.locked = false;
    }

    void ShowInternal(int petId)
    {
        petName.text = Language.GetText("Pet.name" + petId);
        petSkillInfo.text = Language.GetText("Pet.skill" + petId);
        // The skill text is followed by the "check more" text, separated by a space.
        petSkillInfo.text = string.Format("{0} {1}", Language.GetText(string.Format("Pet.skill{0}", petId)), Language.GetText("Pet.checkMore"));

        PetCameraController.DrawPet(petId, true, Vector3.down * 1.1f);
        EventCenter.Invoke("PetRawImg", Utils.Hash("id", petId, "show", true));
        CoroutineProxy.Start(popup.Show(false));
    }

    public void OnOKClick()
    {
        StartCoroutine(Hide());
    }

    IEnumerator Hide()
    {
        // The loading indicator stays on while pet data is still loading.
        Global.loadingActive = true;
        while (Pet.isLoading)
            yield return null;
        Global.loadingActive = false;

        // With no pet data after loading, the popup stays open and bad-network handling runs
        // instead.
        if (Pet.datas.Count <= 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }
        PetCameraController.HideDraw(false);
        StartCoroutine(popup.Hide(false));
    }

    void OnDestroy()
    {
        // The load request is static, so it is unloaded when the instance is destroyed.
        request.Unload();
    }
}
