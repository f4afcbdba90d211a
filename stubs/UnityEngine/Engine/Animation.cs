// Stands in for Unity's Animator, Animation and ParticleSystem: parameters and settings stored, nothing moves; clips have no length, so waits on them end at once.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length, frameRate = 60f;
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
	}

	public struct AnimatorClipInfo { }

	public class Animator : Behaviour
	{
		public float speed = 1f;
		int mState;
		[NonSerialized] Dictionary<string, object> mParams;
		Dictionary<string, object> parameters { get { return mParams ?? (mParams = new Dictionary<string, object>()); } }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		/// <summary>
		/// The state is keyed by string.GetHashCode, not Animator.StringToHash as in Unity, so
		/// shortNameHash after Play(name) need not match a hash that game code computes with
		/// StringToHash.
		/// </summary>
		public void Play(string stateName) { mState = stateName.GetHashCode(); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { mState = stateNameHash; }
		/// <summary>
		/// normalizedTime is always 1, so each state reads as finished; Unity reports how far the
		/// state has played.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { shortNameHash = mState, normalizedTime = 1f }; }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip = new AnimationClip();
		public float speed = 1f, time;
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0f ? time / length : 1f; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s = mStates.Find(x => x.name == name);
				if (s == null) mStates.Add(s = new AnimationState { name = name });
				return s;
			}
		}
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void Stop() { }
		public IEnumerator GetEnumerator() { return mStates.GetEnumerator(); }
	}

	public class ParticleSystem : Component
	{
		public bool loop;
		public float startLifetime = 5f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public bool IsAlive() { return false; }
	}
}
