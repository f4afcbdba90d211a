/*
 * Every Play adds a fresh AudioSource to one hidden host object that is kept across scenes, and
 * files it under a new id counting up from 1, so 0 can mean nothing played. Clips come from the
 * bundle loaded by Preload and are cached by name; until Preload has finished, Play returns 0. A
 * finished one-shot source is not removed when it ends but at the start of the next Play.
 * Initialize must run for volume changes to reach sounds that are already playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 按文件名播放 audio 资源包里的声音。Play 返回的 id 用于 Stop/Pause/UnPause；
/// 音量取自 Settings，设置改变时（"AudioSoundVoice"/"AudioMusicVoice" 事件）即时生效。
/// </summary>
public static class AudioPlayer
{
	class Host : MonoBehaviour
	{
	}

	class Playing
	{
		public AudioSource source;
		public AudioType type;
		public bool paused;
		/// <summary>
		/// Set while a delayed start is pending, so RemoveFinished does not take a source that has
		/// not begun yet for a finished one.
		/// </summary>
		public bool waiting;
	}

	static Host mHost;
	static AssetBundle mAssetBundle;
	static Dictionary<string, AudioClip> mClips = new Dictionary<string, AudioClip>();
	static Dictionary<int, Playing> mPlayings = new Dictionary<int, Playing>();
	static int mLastId;

	public static void Initialize()
	{
		EventCenter.AddListener("AudioSoundVoice", OnSoundVoice);
		EventCenter.AddListener("AudioMusicVoice", OnMusicVoice);
	}

	public static IEnumerator Preload()
	{
		AssetBundleOperation operation = AssetBundleManager.Load(Config.AudioAssetBundle);
		yield return operation;
		mAssetBundle = operation.assetBundle;
		if (mAssetBundle == null)
			Debug.LogError("Load audio AssetBundle failed: " + operation.error);
	}

	public static int Play(string name)
	{
		return Play(new AudioParms(name));
	}

	public static int Play(AudioParms parms)
	{
		RemoveFinished();
		AudioClip clip = GetClip(parms.name);
		if (clip == null)
			return 0;

		Playing playing = new Playing();
		playing.type = parms.type;
		// Reading host can rebuild it and clear mPlayings; this happens before the new entry is
		// added, so the entry survives.
		playing.source = host.gameObject.AddComponent<AudioSource>();
		playing.source.clip = clip;
		playing.source.loop = parms.loop;
		playing.source.volume = GetVolume(parms.type);
		mPlayings[++mLastId] = playing;
		if (parms.delay > 0)
		{
			playing.waiting = true;
			host.StartCoroutine(PlayDelayed(playing, parms.delay));
		}
		else
		{
			playing.source.Play();
		}
		return mLastId;
	}

	public static void Stop(int id)
	{
		Playing playing;
		if (!mPlayings.TryGetValue(id, out playing))
			return;
		mPlayings.Remove(id);
		if (playing.source != null)
		{
			playing.source.Stop();
			Object.Destroy(playing.source);
		}
	}

	public static void Pause(int id)
	{
		Playing playing;
		if (mPlayings.TryGetValue(id, out playing) && !playing.paused)
		{
			playing.paused = true;
			playing.source.Pause();
		}
	}

	public static void UnPause(int id)
	{
		Playing playing;
		if (mPlayings.TryGetValue(id, out playing) && playing.paused)
		{
			playing.paused = false;
			playing.source.UnPause();
		}
	}

	/// <summary>
	/// 停止所有音效，背景音乐不受影响
	/// </summary>
	public static void StopAllSound()
	{
		// Ids are collected first because Stop removes entries, and the dictionary cannot change
		// while it is being enumerated.
		List<int> ids = new List<int>();
		foreach (KeyValuePair<int, Playing> kvp in mPlayings)
		{
			if (kvp.Value.type == AudioType.Sound)
				ids.Add(kvp.Key);
		}
		foreach (int id in ids)
			Stop(id);
	}

	static IEnumerator PlayDelayed(Playing playing, float delay)
	{
		yield return new WaitForSeconds(delay);
		playing.waiting = false;
		// Stop may have destroyed the source during the wait.
		if (playing.source != null)
			playing.source.Play();
	}

	static AudioClip GetClip(string name)
	{
		AudioClip clip;
		if (string.IsNullOrEmpty(name) || mAssetBundle == null)
			return null;
		if (!mClips.TryGetValue(name, out clip))
		{
			clip = mAssetBundle.LoadAsset<AudioClip>(name);
			if (clip == null)
				Debug.LogError("Audio clip not found: " + name);
			// A null result is cached too, so a missing clip is logged once and not looked up
			// again.
			mClips[name] = clip;
		}
		return clip;
	}

	static float GetVolume(AudioType type)
	{
		return type == AudioType.Music ? Settings.music : Settings.sound;
	}

	static void OnSoundVoice(object args)
	{
		SetVolume(AudioType.Sound);
	}

	static void OnMusicVoice(object args)
	{
		SetVolume(AudioType.Music);
	}

	static void SetVolume(AudioType type)
	{
		foreach (Playing playing in mPlayings.Values)
		{
			if (playing.type == type && playing.source != null)
				playing.source.volume = GetVolume(type);
		}
	}

	/// <summary>
	/// 回收播放完的音效（循环、暂停中和等待延迟的除外）
	/// </summary>
	static void RemoveFinished()
	{
		List<int> ids = new List<int>();
		foreach (KeyValuePair<int, Playing> kvp in mPlayings)
		{
			Playing playing = kvp.Value;
			if (playing.source == null || (!playing.source.loop && !playing.paused && !playing.waiting && !playing.source.isPlaying))
				ids.Add(kvp.Key);
		}
		foreach (int id in ids)
			Stop(id);
	}

	static Host host
	{
		get
		{
			if (mHost == null)
			{
				GameObject go = new GameObject("AudioPlayer");
				Object.DontDestroyOnLoad(go);
				mHost = go.AddComponent<Host>();
				// Entries left over from a destroyed host point at destroyed sources, so they are
				// dropped along with it.
				mPlayings.Clear();
			}
			return mHost;
		}
	}
}
