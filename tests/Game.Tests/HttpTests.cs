using System;
using LitJson;
using UnityEngine;
using Xunit;

// The game's CGI client as GameController hooks it: the request that goes out and the reply its callbacks get.
[Collection("Engine")]
public class HttpTests : IDisposable
{
	public HttpTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		Global.Reset();
	}

	public void Dispose()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
	}

	// What GameController.Awake does: the game's request and reply hooks, the base URL pointed at the test's server.
	static void InstallGameHooks(LoopbackServer server)
	{
		PlayerPrefs.SetString("User.Language", "English");
		GameObject go = new GameObject("GameController");
		go.SetActive(false);
		GameController controller = go.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		Global.userData.uid = 1001;
		Global.CgiBaseUrl = server.BaseUrl;
	}

	[Fact]
	public void SubmitPostsTheFormToBaseUrlPlusCgiAndHandsTheCallbackTheReply()
	{
		using (var server = new LoopbackServer())
		{
			server.Reply("game/update/", "{\"_d\":{\"ret\":0,\"money\":500},\"_t\":1500000000}");
			InstallGameHooks(server);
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
			InstallGameHooks(server);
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
		float timeout = Config.DefaultTimeout;
		Config.DefaultTimeout = 0.3f;
		try
		{
			using (var server = new LoopbackServer())
			{
				server.Reply("zhuanpan/play/", "{\"_d\":{\"ret\":0}}", 200, 3000);
				InstallGameHooks(server);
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
			InstallGameHooks(server);
			Global.userData.guide = 1;
			GuideServer.Initialize(JsonMapper.ToObject("[{},{},{},{},{},{},{\"petNew_list\":{\"ret\":0,\"pets\":[1]}}]"), null);
			JsonData reply = null;

			HTTPOperation operation = HTTP.Submit("petNew/list/", null, json => reply = json);

			Assert.True(operation.isDone);
			Assert.Equal(0, (int)reply["ret"]);
			Assert.Same(reply, operation.GetJsonData());
			Assert.Empty(server.Requests);
		}
	}
}
