/*
 * Tracks one request and can be yielded in a coroutine, since MoveNext returns true until isDone
 * is set. Wait polls the WWW each frame for up to Config.DefaultTimeout seconds of wall-clock
 * time. It then records a timeout, the WWW error or the reply text, and each error adds to a count
 * shared by all operations until ResetErrorTimes. If beforeCallback is set, the callback runs only
 * when that hook calls Finish. Otherwise the text is parsed here, null on error or bad JSON, and
 * Finish stores it for GetJsonData.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;

/// <summary>
/// 一次协议请求，可在协程中 yield 等待；完成后 GetJsonData 返回回调拿到的数据
/// </summary>
public class HTTPOperation : IEnumerator
{
	public WWW www;
	public string error;
	public string text;
	public bool isDone;

	static int errorTimes;

	HTTPCallback mCallback;
	JsonData mJson;

	public HTTPOperation(HTTPCallback callback)
	{
		mCallback = callback;
	}

	public JsonData GetJsonData()
	{
		return mJson;
	}

	public string GetErrorLog()
	{
		return string.Format("{0} (errors: {1})", error, errorTimes);
	}

	public static void ResetErrorTimes()
	{
		errorTimes = 0;
	}

	internal IEnumerator Wait()
	{
		DateTime startTime = DateTime.Now;
		while (!www.isDone && (DateTime.Now - startTime).TotalSeconds < Config.DefaultTimeout)
		{
			yield return null;
		}

		if (!www.isDone)
			error = "Request timeout.";
		else if (!string.IsNullOrEmpty(www.error))
			error = www.error;
		else
			text = www.text;
		if (error != null)
			errorTimes++;

		isDone = true;
		if (HTTP.beforeCallback != null)
		{
			HTTP.beforeCallback(Finish, this);
		}
		else
		{
			JsonData json = null;
			try
			{
				if (error == null)
					json = JsonMapper.ToObject(text);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
			Finish(json);
		}
		// Only a request cut off by the timeout is disposed here.
		if (!www.isDone)
			www.Dispose();
	}

	internal void Finish(JsonData json)
	{
		mJson = json;
		if (mCallback != null)
			mCallback(json);
	}

	public object Current { get { return null; } }
	public bool MoveNext() { return !isDone; }
	public void Reset() { }
}
