// Stands in for Unity's audio: nothing is heard; a source counts as playing while it loops or for its clip's length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		bool mPlaying, mPaused;
		float mEnd;
		public bool isPlaying { get { return mPlaying && !mPaused && (loop || Time.time < mEnd); } }
		public void Play() { mPlaying = true; mPaused = false; mEnd = Time.time + (clip != null ? clip.length : 0f); }
		public void Stop() { mPlaying = false; }
		public void Pause() { if (!mPaused) { mPaused = true; mEnd -= Time.time; } }
		public void UnPause() { if (mPaused) { mPaused = false; mEnd += Time.time; } }
	}
}
