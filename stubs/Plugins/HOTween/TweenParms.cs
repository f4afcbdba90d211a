// Stands in for HOTween's TweenParms, TweenDelegate, TweenEvent and EaseType: the settings a tween is made with.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween.Core
{
	// OnComplete with parms sits on a base class, so that a parameterless `delegate { }` binds to TweenParms.OnComplete(TweenCallback):
	// C# drops a base class's candidates when the derived class has an applicable one.
	public abstract class TweenParmsBase
	{
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
		{
			onCompleteWParms = function;
			onCompleteParms = funcParms;
			return (TweenParms)this;
		}
	}
}

namespace Holoville.HOTween
{
	public class TweenParms : TweenParmsBase
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal TweenDelegate.TweenCallback onStart, onUpdate, onComplete;

		public TweenParms Prop(string propName, object endVal) { props.Add(new KeyValuePair<string, object>(propName, endVal)); return this; }
		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms Delay(float delay) { this.delay = delay; return this; }
		public TweenParms OnStart(TweenDelegate.TweenCallback function) { onStart = function; return this; }
		public TweenParms OnUpdate(TweenDelegate.TweenCallback function) { onUpdate = function; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback function) { onComplete = function; return this; }
	}

	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent callbackData);
	}

	public class TweenEvent
	{
		public readonly object[] parms;
		internal TweenEvent(object[] parms) { this.parms = parms; }
	}

	public enum EaseType
	{
		Linear,
		EaseOutSine, EaseInOutSine,
		EaseInQuad, EaseOutQuad, EaseInOutQuad,
		EaseOutCubic, EaseInOutCubic,
		EaseOutQuart, EaseInOutQuart,
		EaseInQuint,
		EaseOutExpo,
		EaseInCirc, EaseOutCirc,
		EaseInBack, EaseOutBack, EaseInOutBack,
		EaseOutElastic,
		EaseInBounce, EaseOutBounce
	}
}
