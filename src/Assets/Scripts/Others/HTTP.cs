/*
 * Sends game requests. beforeReqeust may rewrite the URL and form by reference first, and the
 * rewritten URL decides the route: GuideServer answers its own requests locally, and every other
 * request goes out as a WWW, posted when there is a form. Both routes run through
 * StartWithoutStop, so CoroutineProxy.StopAll never cancels them.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 游戏协议请求：发出 WWW 请求，完成（或超时）后经 beforeCallback 整理回包再交给回调。
/// 新手引导期间由 GuideServer 在本地应答它认领的请求。
/// </summary>
public static class HTTP
{
	public delegate void BeforeRequest(ref string url, ref WWWForm form);
	public delegate void BeforeCallback(HTTPCallback callback, HTTPOperation operation);

	public static BeforeRequest beforeReqeust;
	public static BeforeCallback beforeCallback;

	public static HTTPOperation Submit(string url, WWWForm form = null, HTTPCallback callback = null)
	{
		if (beforeReqeust != null)
			beforeReqeust(ref url, ref form);

		HTTPOperation operation = new HTTPOperation(callback);
		if (GuideServer.IsGuideRequest(url))
		{
			CoroutineProxy.StartWithoutStop(Respond(url, form, operation));
		}
		else
		{
			operation.www = form == null ? new WWW(url) : new WWW(url, form);
			CoroutineProxy.StartWithoutStop(operation.Wait());
		}
		return operation;
	}

	// 本地应答也像服务器的回包一样在之后的帧到达
	static IEnumerator Respond(string url, WWWForm form, HTTPOperation operation)
	{
		yield return null;
		GuideServer.Respond(url, form, operation.Finish);
		operation.isDone = true;
	}
}
