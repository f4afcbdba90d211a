// Plays the game's server in tests: an HTTP listener on 127.0.0.1 (free port) that records each request
// (CGI path and form fields) and answers what the test set for that CGI path (404 otherwise).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class LoopbackServer : IDisposable
{
	public sealed class Request
	{
		public string Cgi;
		public Dictionary<string, string> Form = new Dictionary<string, string>();
	}

	readonly HttpListener mListener = new HttpListener();
	readonly Dictionary<string, (int status, byte[] body, int delayMs)> mReplies = new Dictionary<string, (int, byte[], int)>();
	readonly List<Request> mRequests = new List<Request>();

	// Base URL ending with "/": point Global.CgiBaseUrl at it.
	public readonly string BaseUrl;

	public LoopbackServer()
	{
		// Port 0 lets the OS pick a free loopback port; the probe is stopped so the HttpListener
		// can bind that same port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		BaseUrl = "http://127.0.0.1:" + port + "/";
		mListener.Prefixes.Add(BaseUrl);
		mListener.Start();
		// Serving runs in the background, so the constructor returns as soon as the listener is
		// started.
		Task.Run(Serve);
	}

	// What the server answers to BaseUrl + cgi (a delay longer than the game's timeout plays a server that hangs).
	public void Reply(string cgi, string body, int status = 200, int delayMs = 0)
	{
		Reply(cgi, Encoding.UTF8.GetBytes(body), status, delayMs);
	}

	// Bytes (e.g. an image) as the answer.
	public void Reply(string cgi, byte[] body, int status = 200, int delayMs = 0)
	{
		lock (mReplies) mReplies[cgi] = (status, body, delayMs);
	}

	public List<Request> Requests
	{
		// The copy is taken under the lock, so a test can enumerate it while answer tasks keep
		// adding requests.
		get { lock (mRequests) return new List<Request>(mRequests); }
	}

	async Task Serve()
	{
		while (mListener.IsListening)
		{
			HttpListenerContext context;
			// Once Dispose closes the listener, the pending GetContextAsync throws; that ends the
			// loop.
			try { context = await mListener.GetContextAsync(); }
			catch (Exception) { return; }
			// Each request gets its own task, so a delayed reply never holds up the requests
			// behind it.
			_ = Task.Run(() => Answer(context));
		}
	}

	void Answer(HttpListenerContext context)
	{
		var request = new Request { Cgi = context.Request.Url.AbsolutePath.TrimStart('/') };
		string body = new StreamReader(context.Request.InputStream).ReadToEnd();
		// The body is read as form-urlencoded: "a=1&b" gives a = "1" and b = "". A repeated key
		// keeps its last value.
		foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = pair.Split('=', 2);
			request.Form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
		}
		// The request is recorded before the delay, so a test sees it even while the reply is
		// still hanging.
		lock (mRequests) mRequests.Add(request);

		(int status, byte[] body, int delayMs) reply;
		lock (mReplies)
			if (!mReplies.TryGetValue(request.Cgi, out reply)) reply = (404, new byte[0], 0);
		if (reply.delayMs > 0) Thread.Sleep(reply.delayMs);
		// The client may have given up on a delayed reply before it is written; the exception from
		// writing to it is swallowed.
		try
		{
			byte[] bytes = reply.body;
			context.Response.StatusCode = reply.status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		catch (Exception) { }
	}

	public void Dispose()
	{
		mListener.Close();
	}
}
