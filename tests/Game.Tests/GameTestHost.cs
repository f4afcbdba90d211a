// The tests' host: a fresh engine and game state, then the GameController object of scene 1, whose Awake hooks the
// game's HTTP client up, with the base URL pointed at the test's loopback server.
using UnityEngine;

public static class GameTestHost
{
	public static GameController Start(LoopbackServer server)
	{
		Clear();
		Global.Reset();
		PlayerPrefs.SetString("User.Language", "English");
		GameController controller = new GameObject("GameController").AddComponent<GameController>();
		Global.CgiBaseUrl = server.BaseUrl;
		return controller;
	}

	public static void Clear()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
	}
}
