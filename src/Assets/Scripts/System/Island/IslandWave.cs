/*
 * Animates two ripple rings on this object's material, each repeating every 5.5 seconds with the
 * second 2.2 seconds ahead. Each frame writes the eased sizes and matching alphas to shader
 * properties.
 */
using UnityEngine;

public class IslandWave : MonoBehaviour {
	const float minWaveSize = 1.375f;
	const float maxWaveSize = 1f;
	const float waveGap=2.2f;
	const float aniTime=5.5f;
	const float fadeInAlphaSize = 1.35f;
	const float fadeOutAlphaSize = 1.05f;
	Material mat;
	void Start(){
		// Renderer.material returns this object's own material instance, so the values set below
		// affect only this renderer.
		mat = this.GetComponent<MeshRenderer> ().material;

	}
	void Update(){
		float curWaveSize1 = mat.GetFloat ("_waveSize");
		float time1 = Time.time%aniTime;
		float waveSize1 = EasingCurves.easeOutQuad (minWaveSize, maxWaveSize, time1/aniTime);
		mat.SetFloat ("_waveSize", waveSize1);
		// Alpha goes from 0 at size 1.375 up to 1 at 1.35, and from 1 at 1.05 down to 0 at 1.0;
		// e.g. 1.36 gives 0.6.
		if (waveSize1 > fadeInAlphaSize) {
			mat.SetFloat ("_Alpha", 1 - (waveSize1 - fadeInAlphaSize) / (minWaveSize - fadeInAlphaSize));
		} else if (waveSize1 < fadeOutAlphaSize) {
			mat.SetFloat ("_Alpha", 1 - (fadeOutAlphaSize - waveSize1) / (fadeOutAlphaSize - maxWaveSize));
		} else {
			mat.SetFloat ("_Alpha", 1);
		}
		// A size below 1.05 last frame and above 1.35 now means the cycle just wrapped, so new
		// Sin/Cos values are set once per cycle.
		if (waveSize1 > fadeInAlphaSize && curWaveSize1 < fadeOutAlphaSize) {
			mat.SetFloat ("_SinX", Mathf.Sin (Time.time));
			mat.SetFloat ("_CosX", Mathf.Cos (Time.time));
		}
		float curWaveSize2 = mat.GetFloat ("_waveSize2");
		float time2 = (Time.time+waveGap)%aniTime;
		float wave2 = EasingCurves.easeOutQuad (minWaveSize, maxWaveSize, time2 / aniTime);
		mat.SetFloat ("_waveSize2", wave2);
		if (wave2 > fadeInAlphaSize) {
			mat.SetFloat ("_Alpha2", 1 - (wave2 - fadeInAlphaSize) / (minWaveSize - fadeInAlphaSize));
		} else if (wave2 < fadeOutAlphaSize) {
			mat.SetFloat ("_Alpha2", 1 - (fadeOutAlphaSize - wave2) / (fadeOutAlphaSize - maxWaveSize));
		} else {
			mat.SetFloat ("_Alpha2", 1);
		}
		if (wave2 > fadeInAlphaSize && curWaveSize2 < fadeOutAlphaSize) {
			mat.SetFloat ("_SinX2", Mathf.Sin (Time.time));
			mat.SetFloat ("_CosX2", Mathf.Cos (Time.time));
		}
	}
}
