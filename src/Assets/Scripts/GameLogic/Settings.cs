/*
 * Player audio and vibration preferences, each cached in a static field and backed by PlayerPrefs.
 * A field holding -1 has not been read yet, so the first getter call loads the stored value or a
 * default. Every setter that changes a value saves it at once. Sound and music each pair a level
 * with an off switch: the getters report 0 while the switch is on, and a change to either part
 * raises an audio event carrying the resulting level.
 */
using UnityEngine;

public static class Settings {

	/// <summary>
	/// -1 marks a field that has not been loaded yet. The setters only write 0..1 or 0/1, so they
	/// never store it.
	/// </summary>
	private static float mSound = -1;
	private static int mSoundOff = -1;
	private static float mMusic = -1;
	private static int mMusicOff = -1;
	private static int mVibrate = -1;

	public const float defaultSound = 0.8f;
	public const float defaultMusic = 0.8f;

	public static float sound {
		get {
			if (mSound == -1)
				mSound = PlayerPrefs.HasKey("sound") ? PlayerPrefs.GetFloat("sound") : defaultSound;
			return soundOff ? 0 : mSound;
		}
		set {
			// A level that clamps to 0 is dropped. Silence therefore goes only through soundOff,
			// and the stored level keeps its last nonzero value.
			value = Mathf.Clamp01(value);
			if (mSound == value || value == 0)
				return;
			mSound = value;
			PlayerPrefs.SetFloat("sound", mSound);
			PlayerPrefs.Save();

			// The event passes the getter's result, which is 0 while soundOff is set.
			EventCenter.Invoke("AudioSoundVoice", sound);

		}
	}

	public static bool soundOff {
		get {
			if (mSoundOff == -1)
				mSoundOff = PlayerPrefs.HasKey("soundOff") ? PlayerPrefs.GetInt("soundOff") : 0;
			return mSoundOff != 0;
		}
		set {
			if (soundOff == value)
				return;
			mSoundOff = value ? 1 : 0;
			PlayerPrefs.SetInt("soundOff", mSoundOff);
			PlayerPrefs.Save();

			// Toggling the switch also fires the level event, so listeners get 0 or the restored
			// level.
			EventCenter.Invoke("AudioSoundVoice", sound);
		}
	}

	public static float music {
		get {
			if (mMusic == -1)
				mMusic = PlayerPrefs.HasKey("music") ? PlayerPrefs.GetFloat("music") : defaultMusic;
			return musicOff ? 0 : mMusic;
		}
		set {
			value = Mathf.Clamp01(value);
			if (mMusic == value || value == 0)
				return;
			mMusic = value;
			PlayerPrefs.SetFloat("music", mMusic);
			PlayerPrefs.Save();

			EventCenter.Invoke("AudioMusicVoice", music);
		}
	}

	public static bool musicOff {
		get {
			if (mMusicOff == -1)
				mMusicOff = PlayerPrefs.HasKey("musicOff") ? PlayerPrefs.GetInt("musicOff") : 0;
			return mMusicOff != 0;
		}
		set {
			if (musicOff == value)
				return;
			mMusicOff = value ? 1 : 0;
			PlayerPrefs.SetInt("musicOff", mMusicOff);
			PlayerPrefs.Save();

			EventCenter.Invoke("AudioMusicVoice", music);
		}
	}

	public static bool vibrate {
		get {
			if (mVibrate == -1)
				mVibrate = PlayerPrefs.HasKey("vibrate") ? PlayerPrefs.GetInt("vibrate") : 1;
			return mVibrate != 0;
		}
		set {
			if (vibrate == value)
				return;
			mVibrate = value ? 1 : 0;
			PlayerPrefs.SetInt("vibrate", mVibrate);
			PlayerPrefs.Save();
		}
	}
}
