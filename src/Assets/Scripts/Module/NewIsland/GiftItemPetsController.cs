/*
 * Shows a pet model in the gift item for some islands. Island 2 and island 4 each get a pet with
 * its own scale, position and rotation; other islands get none. OnAnimComplete plays the pet's
 * happy motion when one exists.
 */
using UnityEngine;

public class GiftItemPetsController : MonoBehaviour {
    private GameObject currentGiftItemPet;

    private void Awake()
    {
        switch (Global.islandData.islandId)
        {
            case 2:
                currentGiftItemPet = Instantiate(Pet.GetModel(4)) as GameObject;
                currentGiftItemPet.transform.localScale = 0.7f * Vector3.one;
                currentGiftItemPet.transform.localPosition = new Vector3(-0.053f, 0.2f, -0.005f);
                break;
            case 4:
                currentGiftItemPet = Instantiate(Pet.GetModel(6)) as GameObject;
                currentGiftItemPet.transform.localScale = 0.31f * Vector3.one;
                currentGiftItemPet.transform.localPosition = new Vector3(-0.109f, 0.321f, -0.009f);
                currentGiftItemPet.transform.localEulerAngles = Vector3.up * 55;
                break;
            default:
                return;
        }

        // With worldPositionStays false, the scale, position and angles set above are kept as
        // local values relative to this object.
        currentGiftItemPet.transform.SetParent(this.transform, false);
        currentGiftItemPet.SetActive(true);

    }

    public void OnAnimComplete()
    {
        if (currentGiftItemPet != null)
        {
            currentGiftItemPet.GetComponentInChildren<PetModel>().PlayHappyMotion();
        }
    }
}
