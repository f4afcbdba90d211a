/*
 * Plays a one-shot build celebration. On first use, Play loads the effect and particle prefabs and
 * keeps them hidden. It then waits until no popup is open and the camera is not focusing. Next it
 * plays a sound, the particle and one Spine animation, and removes this component, so OnDestroy
 * unloads both requests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using Spine.Unity;

public class BuildEffect : MonoBehaviour
{
	private GameAssetRequest effectRequest;
	private GameAssetRequest particleRequest;
	private GameObject effect;
	private GameObject particle;
	private SkeletonGraphic skeleton;
	
	public IEnumerator Play()
	{
		if (effect == null)
		{
			// preload building effect
			effectRequest = GameAssets.LoadAsync<GameObject>("BuildEffect/BuildEffect");
			yield return effectRequest;
			GameObject prefab = effectRequest.asset as GameObject;
			effect = Instantiate(prefab);
			skeleton = effect.GetComponentInChildren<SkeletonGraphic>();
			effect.SetActive(false);
			effect.transform.SetParent(transform, false);
			
			// preload particle
			particleRequest = GameAssets.LoadAsync<GameObject>("BuildEffect/BuildParticle");
			yield return particleRequest;
			prefab = particleRequest.asset as GameObject;
			particle = Instantiate(prefab);
			particle.SetActive(false);
			particle.transform.SetParent(Global.selfIsland.transform, false);
		}

		while(Global.isPopup || Global.camera.focusing)
		{
			if (Global.islandData.isCompleted)
			{
				// If the island finished while this was waiting, the effect is skipped and the
				// component is removed.
				Destroy(this);
				yield break;
			}
			yield return 0;
		}
		
		yield return new WaitForEndOfFrame();
		AudioPlayer.Play("BuildEffect.mp3");

		effect.SetActive(true);
		// Turning the particle off and then on restarts it, even if it was already active.
		particle.SetActive(false);
		particle.SetActive(true);
		skeleton.ChangeAnimation("zhengxiangjili", false, 1);
		yield return skeleton.WaitForCompletion();
		effect.SetActive(false);
		Destroy(this);
	}
	
	void OnDestroy()
	{
		if (effectRequest != null)
			effectRequest.Unload();
		if (particleRequest != null)
			particleRequest.Unload();
	}
}
