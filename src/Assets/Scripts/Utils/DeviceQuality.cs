/*
 * Picks a Low, Medium or High graphics tier for the device and applies settings from it. The level
 * property works the tier out once per run and caches it in mLevel. It uses a value saved in
 * PlayerPrefs if there is one, and otherwise memory, core count, graphics memory, stencil and
 * image effect support. RecordFPS samples frame rates and saves a tier under the same key, so the
 * result only takes effect on a later run. SetAntiAliasing reads level, and ReduceResolution with
 * WaitForCompletion rescale the screen toward 640 by 960.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeviceQuality {
	public enum Level {
		/// <summary>
		/// Default value of the enum, so the static mLevel starts here, which marks the tier as not
		/// yet computed.
		/// </summary>
		Undefine,
		Low,
		Medium,
		High,
	}

	static DeviceQuality.Level mLevel;
	public static DeviceQuality.Level level
	{
		get {
			if (mLevel == Level.Undefine) {							// Not Define Level, So First Login.
				mLevel = Level.High;
				if (PlayerPrefs.HasKey("QualityLevel")) {			// If PlayerPrefs Contain QualityLevel, So Set it.
					// A saved value is returned as it is, without the hardware checks or the log
					// line.
					mLevel = (Level)PlayerPrefs.GetInt("QualityLevel");// IF Not, Set default Level.High.
					return mLevel;
				}
				// Judge Device Level by MemorySize, CPU, GPU Memory and ScreenSize.
				float temp = ((float)Screen.width * Screen.height) / (1280.0f * 720.0f);
				if (SystemInfo.systemMemorySize < 800 || SystemInfo.processorCount <= 3
				    || SystemInfo.graphicsMemorySize < 300 || SystemInfo.supportsStencil <= 0
				    || !SystemInfo.supportsImageEffects) {
					mLevel = Level.Low;
				} else if (SystemInfo.systemMemorySize >= 1600 && SystemInfo.processorCount >= 4
				           && SystemInfo.graphicsMemorySize / (1 + (temp - 1) * 0.25f) > 400) {
					mLevel = Level.High;
				} else {
					mLevel = Level.Medium;
				}
				Debug.Log ("[DeviceQuality] Level:" + mLevel.ToString());
			}
			return mLevel;
		}
	}

	public static bool NeedReduceResolution() {
		if (Application.platform == RuntimePlatform.Android) {
			return false;
		}
		return false;
	}

	static float samplingTime = 60f;	// The Length of Record Time is  60 sec.
	static List<int> frameList;
	public static IEnumerator RecordFPS() {
		yield return new WaitForSeconds (10f);		// Time to Warm up( 10 sec).
		float startTime = Time.time;
		frameList = new List<int>();
		// A do-while, so at least one sample is always recorded and the later divisions by
		// frameList.Count never see zero.
		do {
			frameList.Add (Mathf.CeilToInt (1f/Time.deltaTime)); // Record frame
			yield return null;
		} while(Time.time-startTime < samplingTime);

		Level level = Level.High;	// Default Level is High. If frame down than this, modify level.
		int totalFrame = 0;
		int maxFrame = 0;
		foreach (int frame in frameList) {
			totalFrame += frame;
			maxFrame = frame > maxFrame ? frame : maxFrame;
		}
		// Integer average compared against 85% of the target; with a target of 60, an average of
		// 50 is below 51 and drops High to Medium.
		if (totalFrame / frameList.Count < Config.TargetFrameRate * 0.85f) {
			level--;
		}
		// A second drop below 60% of the target; at 60 that means under 36, giving Low, the lowest
		// value this method can save.
		if (totalFrame / frameList.Count < Config.TargetFrameRate * 0.6f) {
			level--;
		}

		Debug.Log("Next Login QualityLevel: "+level.ToString());
		Debug.Log("MaxFrame: "+maxFrame);
		Debug.Log("AverageFrame: "+totalFrame/frameList.Count);

		// Read by the level getter on a later run, because mLevel is already cached for this one.
		PlayerPrefs.SetInt ("QualityLevel", (int)level);
	}
	public static void SetAntiAliasing()
	{
		// Low gets no anti-aliasing, while Medium and High get 2 samples; the first call can
		// trigger the hardware checks in level.
		QualitySettings.antiAliasing = level < Level.Medium ? 0 : 2;
	}
	public static void ReduceResolution() {
		// Scales so that the smaller ratio fits 640 by 960; for 1080 by 1920 the scale is 1.6875,
		// giving 640 by 1138 in fullscreen.
		float scale = Mathf.Min (Screen.width / 640f, Screen.height / 960f);
		Screen.SetResolution (Mathf.RoundToInt (Screen.width / scale), Mathf.RoundToInt (Screen.height / scale), true);
		Debug.Log("[DeviceQuality] ReduceResolution.");	
	}
	public static IEnumerator WaitForCompletion() {
		float startTime = Time.time;
		do {
			yield return 0;
		} while (Screen.width != 640 && Screen.height != 960 && Time.time - startTime < 0.5f);
		yield return new WaitForEndOfFrame ();
	}

	private void LogSystemInfo() {
		Debug.Log ("SystemInfo.deviceModel=" + SystemInfo.deviceModel);
		Debug.Log ("SystemInfo.deviceName=" + SystemInfo.deviceName);
		Debug.Log ("SystemInfo.deviceType=" + SystemInfo.deviceType);
		Debug.Log ("SystemInfo.graphicsDeviceID=" + SystemInfo.graphicsDeviceID);
		Debug.Log ("SystemInfo.graphicsDeviceName=" + SystemInfo.graphicsDeviceName);
		Debug.Log ("SystemInfo.graphicsDeviceVendor=" + SystemInfo.graphicsDeviceVendor);
		Debug.Log ("SystemInfo.graphicsDeviceVendorID=" + SystemInfo.graphicsDeviceVendorID);
		Debug.Log ("SystemInfo.graphicsDeviceVersion=" + SystemInfo.graphicsDeviceVersion);
		Debug.Log ("SystemInfo.graphicsMemorySize=" + SystemInfo.graphicsMemorySize);
		Debug.Log ("SystemInfo.graphicsShaderLevel=" + SystemInfo.graphicsShaderLevel);
		Debug.Log ("SystemInfo.maxTextureSize=" + SystemInfo.maxTextureSize);
		Debug.Log ("SystemInfo.npotSupport=" + SystemInfo.npotSupport);
		Debug.Log ("SystemInfo.operatingSystem=" + SystemInfo.operatingSystem);
		Debug.Log ("SystemInfo.processorCount=" + SystemInfo.processorCount);		
		Debug.Log ("SystemInfo.processorType=" + SystemInfo.processorType);
		Debug.Log ("SystemInfo.supportedRenderTargetCount=" + SystemInfo.supportedRenderTargetCount);
		Debug.Log ("SystemInfo.supports3DTextures=" + SystemInfo.supports3DTextures);
		Debug.Log ("SystemInfo.supportsAccelerometer=" + SystemInfo.supportsAccelerometer);
		Debug.Log ("SystemInfo.supportsComputeShaders=" + SystemInfo.supportsComputeShaders);
		Debug.Log ("SystemInfo.supportsGyroscope=" + SystemInfo.supportsGyroscope);
		Debug.Log ("SystemInfo.supportsImageEffects=" + SystemInfo.supportsImageEffects);
		Debug.Log ("SystemInfo.supportsInstancing=" + SystemInfo.supportsInstancing);
		Debug.Log ("SystemInfo.supportsLocationService=" + SystemInfo.supportsLocationService);
		Debug.Log ("SystemInfo.supportsRenderTextures=" + SystemInfo.supportsRenderTextures);
		Debug.Log ("SystemInfo.supportsRenderToCubemap=" + SystemInfo.supportsRenderToCubemap);
		Debug.Log ("SystemInfo.supportsShadows=" + SystemInfo.supportsShadows);
		Debug.Log ("SystemInfo.supportsSparseTextures=" + SystemInfo.supportsSparseTextures);
		Debug.Log ("SystemInfo.supportsStencil=" + SystemInfo.supportsStencil);
		Debug.Log ("SystemInfo.systemMemorySize=" + SystemInfo.systemMemorySize);		
	}
}
