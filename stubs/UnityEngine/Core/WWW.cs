// Stands in for WWW and WWWForm: real HTTP through HttpClient (a file: URL, file:/path or file:///path in any case, read from disk), completion seen on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient sClient = new HttpClient();
		static List<WWW> sPending = new List<WWW>();
		internal static void Clear() { sPending.Clear(); }

		Task<(byte[], string, Dictionary<string, string>)> mTask;
		bool mDone;
		byte[] mBytes = new byte[0];
		string mError;
		Dictionary<string, string> mHeaders = new Dictionary<string, string>();
		Texture2D mTexture;
		AssetBundle mAssetBundle;

		public string url { get; private set; }
		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			mTask = Task.Run(() => Fetch(url, postData, headers));
			sPending.Add(this);
		}
		/// <summary>
		/// The version argument is ignored and nothing is cached, so each call starts a fresh
		/// download; Unity's LoadFromCacheOrDownload reuses a cached copy stored under that
		/// version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		static async Task<(byte[], string, Dictionary<string, string>)> Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var received = new Dictionary<string, string>();
			try
			{
				if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("jar:file:", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
				{
					string path = url.Contains("://") ? Uri.UnescapeDataString(url.Substring(url.IndexOf("://") + 3)) : url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(5)) : url;
					if (!File.Exists(path)) return (new byte[0], "Couldn't open file " + path, received);
					return (await File.ReadAllBytesAsync(path), null, received);
				}
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var kv in headers)
						if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) request.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
				using (HttpResponseMessage response = await sClient.SendAsync(request))
				{
					received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var h in response.Headers.Concat(response.Content.Headers)) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					return (body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase, received);
				}
			}
			catch (Exception e) { return (new byte[0], e.GetBaseException().Message, received); }
		}

		// Called by the frame loop: waits up to one frame of real time for a pending request, then marks the finished ones done.
		internal static void WaitForAny(float seconds)
		{
			if (sPending.Count == 0) return;
			Task.WaitAny(sPending.Select(w => (Task)w.mTask).ToArray(), TimeSpan.FromSeconds(seconds));
			foreach (WWW w in sPending.ToArray())
				if (w.mTask.IsCompleted)
				{
					(w.mBytes, w.mError, w.mHeaders) = w.mTask.Result;
					w.mDone = true;
					sPending.Remove(w);
				}
		}

		public bool isDone { get { return mDone; } }
		public override bool keepWaiting { get { return !mDone; } }
		/// <summary>
		/// Progress only jumps from 0 to 1, while Unity reports fractional progress during a
		/// download.
		/// </summary>
		public float progress { get { return mDone ? 1f : 0f; } }
		public string error { get { return mError; } }
		public byte[] bytes { get { return mBytes; } }
		public string text { get { return Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF'); } }
		public Dictionary<string, string> responseHeaders { get { return mHeaders; } }
		// A blank texture of the image's size (8x8 when the data is no PNG/JPEG, as Unity's "?" image).
		public Texture2D texture
		{
			get
			{
				if (!mDone) return new Texture2D(8, 8);
				if (mTexture == null) { mTexture = new Texture2D(8, 8); mTexture.LoadImage(mBytes); }
				return mTexture;
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				// The bundle is only an empty object named after the URL's file name, query string
				// cut off; Unity loads the bundle's real contents.
				if (mAssetBundle == null && mDone && mError == null) mAssetBundle = new AssetBundle { name = Path.GetFileName(url.Split('?')[0]) };
				return mAssetBundle;
			}
		}
		/// <summary>
		/// Disposing only stops the frame loop from watching this request: the HTTP task keeps
		/// running and its result is never copied in, whereas Unity aborts the transfer.
		/// </summary>
		public void Dispose() { sPending.Remove(this); }
	}

	public sealed class WWWForm
	{
		List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { mFields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", mFields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); } }
	}
}
