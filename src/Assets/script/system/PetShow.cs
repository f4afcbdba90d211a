/*
 * Sits on each pet camera, holds the PetModel it instantiates there, and turns PetRawImg events
 * for that pet's id into show, click, rotate and gain motions. When a show or click motion starts,
 * time records it. Clicks, drags and pointer-ups are then ignored for 3 seconds. ResetPetPost
 * offsets the container and poses the model for the texture or detail view.
 */
using System.Collections;
using UnityEngine;

public class PetShow : MonoBehaviour
{
    [SerializeField]
    private Transform container;
    private Vector3 originPosition;
    float time, downTime;

    public PetModel pet { get; private set; }

    void Awake()
    {
        // Every PetShow hears every PetRawImg event; the id check in OnImgHandle filters them.
        EventCenter.AddListener("PetRawImg", OnImgHandle);
        originPosition = container.localPosition;
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("PetRawImg", OnImgHandle);
    }

    public Texture SetPetShow(int id, GameObject petCameraGo)
    {
        pet = Instantiate(Pet.GetModel(id)).GetComponent<PetModel>();
        var father = petCameraGo.transform.FindChild("GameObject");
        pet.transform.SetParent(father, false);
        ResetPetPost(false);
        var tex = petCameraGo.GetComponent<Camera>().targetTexture;
        return tex;
    }

    private void OnImgHandle(object obj)
    {
        var ht = (Hashtable)obj;
        if ((int)ht["id"] != pet.id)
        {
            return;
        }

        if (ht.ContainsKey("show") && (bool)ht["show"])
        {
            time = Time.time;
            CoroutineProxy.Start(pet.PlayUIDetailShowMotion());
            return;
        }

        if (ht.ContainsKey("pointerDown") && (bool)ht["pointerDown"])
        {
            downTime = Time.time;
            pet.StopRotateBack();
            return;
        }

        if (ht.ContainsKey("pointerUp") && (bool)ht["pointerUp"])
        {
            if (Time.time - time <= 3)
            {
                return;
            }
            // A pointer-up within 0.1 s of the pointer-down counts as a tap and plays the click
            // motion, if the model is neither returning nor held. Otherwise the model starts
            // rotating back.
            if (Time.time - downTime <= 0.1f && !pet.rotatingBack && !pet.holding)
            {
                time = Time.time;
                CoroutineProxy.Start(pet.ShowClickMotion());
            }
            else
            {
                pet.RotateBack();
            }
            return;
        }

        // The click and rotate branches do not return, so later keys in the same table are still
        // checked.
        if (ht.ContainsKey("click") && (bool)ht["click"])
        {
            if (Time.time - time <= 3)
            {
                return;
            }
            time = Time.time;
            CoroutineProxy.Start(pet.ShowClickMotion());
        }

        if (ht.ContainsKey("rotate"))
        {
            if (Time.time - time <= 3)
            {
                return;
            }
            pet.OnRotate((float)ht["rotate"]);
        }

        if (ht.ContainsKey("gainShow") && (bool)ht["gainShow"])
        {
            CoroutineProxy.Start(ShowGainMotion());
        }
    }

    IEnumerator ShowGainMotion()
    {
        AudioPlayer.Play("cong.mp3");
        var node = transform.GetChild(0);
        // The local time hides the field of that name, so the gain animation does not change the
        // 3-second lockout.
        float time = Time.time;
        float gap = 0;
        while (true)
        {
            if (gap >= 1)
            {
                break;
            }
            node.localScale = Vector3.one * Mathf.Lerp(0, 1, gap);
            node.localPosition = Bezier.GetPoint(new Vector3(0, -5, 10), new Vector3(0, 5, 8), new Vector3(0, -0.5f, 7), gap);

            yield return 0;
            // gap is elapsed seconds, so the node grows from 0 to full size along the curve over
            // one second.
            gap = Time.time - time;
        }

        CoroutineProxy.Start(pet.ShowClickMotion());
    }

    public void ResetPetPost(bool isModel, Vector3 offset = default(Vector3))
    {
        // The offset is added to the position captured in Awake, so repeated calls do not
        // accumulate.
        container.localPosition = originPosition + offset;
        pet.SetTexturePosition(isModel);
    }

    public void ShowTailEffect()
    {
        pet.ShowTailEffect();
    }

    public void DestoryTailEffect()
    {
        pet.DestoryTailEffect();
    }
}
