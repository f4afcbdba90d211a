/*
 * Loads the wheel reward effect prefab asynchronously and keeps a hidden instance under this
 * object; Play reveals it with a sound and a camera shake. Initialize has to finish as a coroutine
 * before Play, or effect is still null. Destroying the component destroys the instance and unloads
 * the request.
 */
using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;
using Object = UnityEngine.Object;

public class WheelRewardEffect : MonoBehaviour
{
    private GameAssetRequest request;
    private GameObject effect;

    public IEnumerator Initialize()
    {
        // A non-null request makes repeated Initialize calls do nothing.
        if (request == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Wheel/WheelReward");
            yield return request;
            effect = Instantiate(request.asset as GameObject);
            effect.transform.SetParent(transform, false);
            effect.SetActive(false);
        }
    }

    public void Play(int petId)
    {
        effect.SetActive(true);
        // Pet id 6 gets its own sound.
        AudioPlayer.Play(petId == 6 ? "WheelRewardShark.mp3" : "WheelReward.mp3");
        StartCoroutine(Global.camera.Shake(3f));
        // Removes this component, not the GameObject, after 10 seconds, which triggers the
        // OnDestroy cleanup.
        Destroy(this,10);
    }

    private void OnDestroy()
    {
        if(effect != null)
            Destroy(effect);
        if (request != null)
        {
            request.Unload();
            request = null;
        }
    }
}
