/*
 * Deactivates its GameObject once every child particle system has finished. A looping system never
 * finishes, so finding one at Start disables this component instead.
 */
using UnityEngine;

public class AutoDeactiveParticle : MonoBehaviour {

	private ParticleSystem[] particles;

	void Start () {
		particles = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in particles) {
			if (p.loop) {
				Debug.LogError("Loop particle can't be auto deactive. Name: "+gameObject.name);
				enabled = false;
				break;
			}
		}
	}

    void Update()
    {
		// Checks only every 29th frame. If no particle systems were found, the first check
		// deactivates the object at once.
		if(Time.frameCount % 29 == 0){
	        bool flag = true;
			foreach(ParticleSystem p in particles){
				if(p.IsAlive()){
					flag = false;
					break;
				}
			}
			if(flag){
				gameObject.SetActive(false);
			}
		}
    }
}
