// Stands in for Unity's Java bridge: calls return defaults; of the game activity's methods only setup, loadProductList and
// makePurchase answer, on a later frame, through Unity's message to the object named "Native": set up, no local prices,
// and the purchase cancelled (so a billing call never reports a purchase).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		static readonly Dictionary<string, string[]> sAnswers = new Dictionary<string, string[]>
		{
			{ "setup", new[] { "OnSetupComplete", "1" } },
			{ "loadProductList", new[] { "OnProductInfoBack", "[]" } },
			{ "makePurchase", new[] { "OnTransactionCanceled", "" } },
		};

		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args)
		{
			MonoBehaviour native = sAnswers.ContainsKey(methodName) ? GameObject.Find("Native")?.GetComponent<MonoBehaviour>() : null;
			if (native != null) native.StartCoroutine(Answer(sAnswers[methodName]));
		}
		static IEnumerator Answer(string[] answer)
		{
			yield return null;
			GameObject native = GameObject.Find("Native");
			if (native != null) native.SendMessage(answer[0], answer[1]);
		}
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T GetStatic<T>(string fieldName) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
