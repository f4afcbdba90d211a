// Stands in for the Adjust SDK (com.adjust.sdk): analytics that record nothing and never answer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
		public bool sendInBackground;
		public bool eventBuffering;
		public bool launchDeferredDeeplink;

		/// <summary>
		/// These bodies are empty in this stub, whereas the real Adjust.start starts the SDK and
		/// trackEvent sends the event; the AdjustConfig delegates are never called here.
		/// </summary>
		public static void start(AdjustConfig adjustConfig) { }
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}

	public enum AdjustEnvironment { Sandbox, Production }
	public enum AdjustLogLevel { Verbose, Warn, Suppress }

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel = false) { }
		public void setLogLevel(AdjustLogLevel logLevel) { }
		public void setSendInBackground(bool sendInBackground) { }
		public void setEventBufferingEnabled(bool eventBufferingEnabled) { }
		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink) { }
		public void setEventSuccessDelegate(Action<AdjustEventSuccess> eventSuccessDelegate, string sceneName) { }
		public void setEventFailureDelegate(Action<AdjustEventFailure> eventFailureDelegate, string sceneName) { }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { }
		public void setRevenue(double amount, string currency) { }
	}

	public class AdjustEventSuccess
	{
		public string Message, Timestamp, Adid, EventToken;
		public Dictionary<string, object> JsonResponse;
		public string GetJsonResponse() { return null; }
	}

	public class AdjustEventFailure
	{
		public string Message, Timestamp, Adid, EventToken;
		public bool WillRetry;
		public Dictionary<string, object> JsonResponse;
		public string GetJsonResponse() { return null; }
	}
}
