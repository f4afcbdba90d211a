using System.Collections.Generic;

/// <summary>
/// FacebookDelegate.AppRequest的回调，失败或取消时result为空
/// </summary>
public delegate void AppRequestCallback(string result, IEnumerable<string> to, string requestId);
