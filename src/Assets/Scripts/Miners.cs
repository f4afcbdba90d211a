/*
 * While the pearl trip is active, turns this sprite toward the camera and, once every Period
 * frames, swaps its sprite and child objects to match isWork.
 */
using UnityEngine;

public class Miners : MonoBehaviour {
	bool active;
	public Sprite[] status;
	[HideInInspector]public bool isWork;
	SpriteRenderer sprite;
	int RandomDelay;
	public int Period = 15;

	void Awake(){
		sprite = transform.GetComponent<SpriteRenderer>();
		// A random phase in the Period cycle, so separate miners update on different frames.
		RandomDelay = Random.Range(0,Period);
	}

	void Update(){
		if(PearlController.goToPearl){ 
			active = true;
		}
		if(PearlController.backToIsland){
			active = false;
		}
		if(active){
			transform.LookAt(Global.camera.cameraComponent.transform);
			if(Time.frameCount % Period == RandomDelay) {
				// While working, the sprite alternates between status[0] and status[1] for a
				// two-frame animation; while idle, it shows status[2].
				sprite.sprite = status[isWork ? sprite.sprite == status[0] ? 1 : 0 : 2];
				transform.GetChild(0).gameObject.SetActive( !isWork );
				transform.GetChild(1).gameObject.SetActive( isWork );
				transform.GetChild(2).gameObject.SetActive( isWork );
			}
		}
	}

	public void PlayLevelUpParticle(){
		transform.GetChild(3).GetComponent<ParticleSystem>().Play();
	}
}
