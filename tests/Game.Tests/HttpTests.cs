/*
 * Tests the game's CGI client by sending requests with HTTP.Submit to a loopback server that
 * GameTestHost starts. Each test steps the engine with EngineHost.RunUntil until the operation's
 * isDone is true. It then checks what the server recorded, how often the callback ran and what it
 * received. The cases are a success, an error status, a client-side timeout, and a guide request
 * that is answered from local guide data.
 */
using System;
using LitJson;
using UnityEngine;
using Xunit;

// The game's CGI client as GameController hooks it: the request that goes out and the reply its callbacks get.
[Collection("Engine")]
public class HttpTests : IDisposable
{
	/// <summary>
	/// Resets the host's shared globals after each test; the Engine collection keeps these tests
	/// from running in parallel with others that share them.
	/// </summary>
	public void Dispose()
	{
		GameTestHost.Clear();
	}

	[Fact]
	public void SubmitPostsTheFormToBaseUrlPlusCgiAndHandsTheCallbackTheReply()
	{
		using (var server = new LoopbackServer())
		{
			// The body puts the payload under _d and the server time under _t. The asserts show
			// that the callback gets _d's fields with _t added, so reply["_t"] is 1500000000.
			server.Reply("game/update/", "{\"_d\":{\"ret\":0,\"money\":500},\"_t\":1500000000}");
			GameTestHost.Start(server);
			// Submit adds this uid to the form as _uid, which is checked below.
			Global.userData.uid = 1001;
			var form = new WWWForm();
			form.AddField("id", 3);
			JsonData reply = null;
			int calls = 0;

			HTTPOperation operation = HTTP.Submit("game/update/", form, json => { reply = json; calls++; });
			Assert.True(EngineHost.RunUntil(() => operation.isDone));

			LoopbackServer.Request request = Assert.Single(server.Requests);
			Assert.Equal("game/update/", request.Cgi);
			Assert.Equal("3", request.Form["id"]);
			Assert.Equal("1001", request.Form["_uid"]);
			Assert.Equal(1, calls);
			Assert.Equal(0, (int)reply["ret"]);
			Assert.Equal(500, (int)reply["money"]);
			Assert.Equal(1500000000, (int)reply["_t"]);
			Assert.Same(reply, operation.GetJsonData());
		}
	}

	[Fact]
	public void FailedRequestReachesTheCallbackAsNull()
	{
		using (var server = new LoopbackServer())
		{
			server.Reply("game/login/", "Internal error", 500);
			GameTestHost.Start(server);
			// Starts as a non-null value so that Assert.Null proves the callback itself passed
			// null.
			JsonData reply = new JsonData();
			int calls = 0;

			HTTPOperation operation = HTTP.Submit("game/login/", null, json => { reply = json; calls++; });
			Assert.True(EngineHost.RunUntil(() => operation.isDone));

			Assert.Equal(1, calls);
			Assert.Null(reply);
			Assert.Null(operation.GetJsonData());
			Assert.False(string.IsNullOrEmpty(operation.error));
		}
	}

	[Fact]
	public void TimedOutRequestReachesTheCallbackAsNull()
	{
		// The timeout is global, so finally restores it even if an assert fails. At 0.3 against
		// the server's 3000 delay, the client gives up while its www is still not done.
		float timeout = Config.DefaultTimeout;
		Config.DefaultTimeout = 0.3f;
		try
		{
			using (var server = new LoopbackServer())
			{
				server.Reply("zhuanpan/play/", "{\"_d\":{\"ret\":0}}", 200, 3000);
				GameTestHost.Start(server);
				JsonData reply = new JsonData();
				int calls = 0;

				HTTPOperation operation = HTTP.Submit("zhuanpan/play/", new WWWForm(), json => { reply = json; calls++; });
				Assert.True(EngineHost.RunUntil(() => operation.isDone));

				Assert.Equal(1, calls);
				Assert.Null(reply);
				Assert.False(operation.www.isDone);
				Assert.Equal("Request timeout.", operation.error);
			}
		}
		finally
		{
			Config.DefaultTimeout = timeout;
		}
	}

	[Fact]
	public void GuideRequestIsAnsweredByTheLocalGuideServer()
	{
		using (var server = new LoopbackServer())
		{
			GameTestHost.Start(server);
			Global.userData.guide = 1;
			// With guide set, the reply comes from these seven entries and the loopback server
			// records no request.
			GuideServer.Initialize(JsonMapper.ToObject("[{},{},{},{},{},{},{\"petNew_list\":{\"ret\":0,\"pets\":[1]}}]"), null);
			JsonData reply = null;

			HTTPOperation operation = HTTP.Submit("petNew/list/", null, json => reply = json);

			Assert.True(EngineHost.RunUntil(() => operation.isDone));
			Assert.Equal(0, (int)reply["ret"]);
			Assert.Same(reply, operation.GetJsonData());
			Assert.Empty(server.Requests);
		}
	}
}
