/*
 * Drives the settings panel and the windows it opens against a LoopbackServer, checking on-screen
 * texts, the requests the server gets and the EventCenter events the game raises. The constructor
 * starts the host on the server, seeds one player and records the names of six events into events,
 * which tests compare in firing order. OpenSettings, FeedbackPrefab and OpenRename build prefabs
 * from code, register them at their asset paths and return the shown clone. Tests advance frames
 * with EngineHost.RunUntil until a condition holds, and Dispose clears the host and closes the
 * server after each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The settings panel and what it opens: sound, logout, binding Facebook, feedback, about; and renaming the guest.
[Collection("Engine")]
public class SettingsTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so every test gets its own server and
	/// event list; the Engine collection keeps these tests from running in parallel with others
	/// that share the static game state.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Only the event's name is kept and its argument is dropped, so assertions compare sequences
	/// such as WindowChange followed by UpdateNoticeNum.
	/// </summary>
	readonly List<string> events = new List<string>();

	public SettingsTests()
	{
		GameTestHost.Start(server);
		EngineHost.Step();
		// These values come back in later assertions: 1001 as "User ID: 1001", 9 as the level
		// text, head 3 as cur_pic in the rename request, and the nick as the name kept after a
		// refused rename.
		Global.userData.uid = 1001;
		Global.userData.nick = "Captain Ann";
		Global.userData.stars = 9;
		Global.userData.head = 3;
		CommonAssets();
		// The foreach variable is fresh in each pass, so each lambda records its own event name
		// rather than the last one.
		foreach (string name in new[] { "Logout", "BindAccount", "UpdateNoticeNum", "WindowChange", "CloseWindow", "AudioSoundVoice" })
			EventCenter.AddListener(name, arg => events.Add(name));
		// The top-tip pool is added last; the feedback and rename tests count the tips queued in
		// it.
		TopTips();
	}

	public void Dispose()
	{
		GameTestHost.Clear();
		server.Dispose();
	}

	#region Host
	/// <summary>
	/// Builds SettingsPanel from code, registers it at Settings/SettingsPanel and then runs the
	/// panel's own Initialize and Show, as the game does. The nick gets both a Text and a VIPName,
	/// the head gets an Image, and the music slider is moved under a "Music" node before
	/// registration so that clones copy this layout. The 30 frames use a condition that is never
	/// true, so they only let the fade popup open. The returned panel is the shown clone, not the
	/// prefab.
	/// </summary>
	static SettingsPanel OpenSettings()
	{
		SettingsPanel panel = Part<SettingsPanel>(null, "SettingsPanel");
		panel.popup.type = PopupType.Fade;
		panel.nick.gameObject.AddComponent<Text>();
		panel.nick.gameObject.AddComponent<VIPName>();
		panel.headImg.gameObject.AddComponent<Image>();
		panel.musicSlider.transform.SetParent(Node("Music", panel.transform).transform, false);
		Prefab("Settings/SettingsPanel", panel.gameObject);
		// Run drives the Initialize coroutine, and the assertion requires that it reports
		// completion.
		Assert.True(Run(SettingsPanel.Initialize()));
		SettingsPanel.Show();
		EngineHost.RunUntil(() => false, 30);
		return Shown<SettingsPanel>();
	}

	static FeedbackPanel FeedbackPrefab()
	{
		FeedbackPanel panel = Part<FeedbackPanel>(null, "FeedbackPanel", typeof(Popup));
		panel.popup = FadePopup(panel.gameObject);
		// The content must be a RectTransform under the scroll rect, because bubbles are counted
		// among its children.
		panel.scrollRect.content = (RectTransform)Node("Content", panel.scrollRect.transform).transform;
		panel.itemPrefabs = new GameObject[2];
		// Index 0 is the player's bubble and index 1 the reply side's, matching the "0:" and "1:"
		// prefixes that Bubbles reports.
		for (int i = 0; i < 2; i++)
		{
			FeedbackListItem item = Node("Item" + i, null, typeof(LayoutElement), typeof(FeedbackListItem)).GetComponent<FeedbackListItem>();
			item.text = Node("Text", item.transform, typeof(Text)).GetComponent<Text>();
			item.background = (RectTransform)Node("Background", item.transform).transform;
			panel.itemPrefabs[i] = Prefab("Settings/FeedbackItem" + i, item.gameObject);
		}
		return Prefab("Settings/FeedbackPanel", panel.gameObject).GetComponent<FeedbackPanel>();
	}

	static List<string> Bubbles(FeedbackPanel panel)
	{
		var bubbles = new List<string>();
		// GetComponentsInChildren walks the hierarchy depth-first, so the list is in on-screen
		// order, and each entry reads as "type:message".
		foreach (FeedbackListItem item in panel.scrollRect.content.GetComponentsInChildren<FeedbackListItem>()) bubbles.Add(item.feedbackType + ":" + item.message);
		return bubbles;
	}
	#endregion

	#region Settings panel
	[Fact]
	public void OpeningSettingsShowsThePlayersNameIdAndStars()
	{
		// With loginType 0 (a guest), the Facebook connect button shows and disconnect is hidden;
		// FacebookPlayerDisconnectsToTheLoginScreen uses 1 for the opposite case.
		Global.loginType = 0;

		SettingsPanel panel = OpenSettings();

		Assert.True(panel.popup.visible);
		Assert.Equal("Captain Ann", panel.nick.text);
		Assert.Equal("User ID: 1001", panel.userId.text);
		Assert.Equal("9", panel.level.text);
		Assert.True(panel.connectFBButton.gameObject.activeSelf);
		Assert.False(panel.disconnetButton.gameObject.activeSelf);
		// Opening raises WindowChange and then UpdateNoticeNum, and none of the other four
		// listened events.
		Assert.Equal(new[] { "WindowChange", "UpdateNoticeNum" }, events);

		panel.closeButton.onClick.Invoke();
		// The close fade takes frames, so the test waits for it; CloseWindow must be the last
		// event recorded.
		Assert.True(EngineHost.RunUntil(() => !panel.popup.visible));
		Assert.Equal("CloseWindow", events[events.Count - 1]);
	}

	[Fact]
	public void FacebookPictureIsFetchedForTheSettingsHead()
	{
		// Head 0 together with a headUrl makes the panel request the picture from the loopback
		// server, and the head Image is then enabled.
		Global.userData.head = 0;
		Global.userData.headUrl = server.BaseUrl + "pictures/ann.jpg";

		SettingsPanel panel = OpenSettings();

		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "pictures/ann.jpg")));
		Assert.True(panel.headImg.GetComponent<Image>().enabled);
	}

	[Fact]
	public void SoundButtonMutesAndUnmutingAtNoVolumeTurnsItUp()
	{
		Settings.soundOff = false;
		// Volume 0 is the edge case: unmuting at zero is expected to set both Settings.sound and
		// the slider to 0.8, and to raise AudioSoundVoice.
		Settings.sound = 0f;
		SettingsPanel panel = OpenSettings();
		// This drops the events from opening, so the Contains check below sees only what the sound
		// button raised.
		events.Clear();

		panel.soundOffButton.onClick.Invoke();
		Assert.True(Settings.soundOff);
		Assert.True(panel.soundOff.activeSelf);

		panel.soundOffButton.onClick.Invoke();
		Assert.False(Settings.soundOff);
		Assert.False(panel.soundOff.activeSelf);
		Assert.Equal(0.8f, Settings.sound);
		Assert.Equal(0.8f, panel.soundSlider.value);
		Assert.Contains("AudioSoundVoice", events);
	}

	[Fact]
	public void FacebookPlayerDisconnectsToTheLoginScreen()
	{
		// With loginType 1 the disconnect button is shown, and clicking it raises Logout.
		Global.loginType = 1;
		SettingsPanel panel = OpenSettings();

		Assert.True(panel.disconnetButton.gameObject.activeSelf);
		panel.disconnetButton.onClick.Invoke();

		Assert.Contains("Logout", events);
	}

	[Fact]
	public void GuestConnectsFacebookThroughTheBindAccountEvent()
	{
		Global.loginType = 0;
		SettingsPanel panel = OpenSettings();

		// A guest's connect button raises BindAccount and must not raise Logout.
		panel.connectFBButton.onClick.Invoke();

		Assert.Contains("BindAccount", events);
		Assert.DoesNotContain("Logout", events);
	}

	[Fact]
	public void TheWeChatButtonInvitesThroughTencent()
	{
		Global.platform = Platform.Tencent;
		SettingsPanel panel = OpenSettings();
		// The invite list is taken after the panel opens, so it should hold exactly the one invite
		// made by the WeChat button.
		List<string> invites = TencentInvites();

		panel.weixinButton.onClick.Invoke();

		Assert.Single(invites);
	}

	[Fact]
	public void AboutShowsThePlayersIdAndTheVersion()
	{
		Global.userData.version = "1.4.2";
		SettingsPanel settings = OpenSettings();
		// The About prefab is registered after settings is open; the about button loads it when
		// clicked, so registering it before the click is enough.
		AboutPanel about = Part<AboutPanel>(null, "AboutPanel");
		about.popup.type = PopupType.Fade;
		Prefab("Settings/AboutPanel", about.gameObject);

		settings.aboutButton.onClick.Invoke();
		// The lambda reassigns about to the shown clone and waits until it is visible and its
		// version text is filled, because both arrive over several frames.
		Assert.True(EngineHost.RunUntil(() => (about = Shown<AboutPanel>()) != null && about.popup.visible && about.version.text != ""));

		Assert.Equal("User ID: 1001", about.userId.text);
		Assert.Equal("Version 1.4.2", about.version.text);
	}

	[Fact]
	public void BackKeyClosesTheTopWindowFirst()
	{
		SettingsPanel settings = OpenSettings();
		AboutPanel about = Part<AboutPanel>(null, "AboutPanel");
		about.popup.type = PopupType.Fade;
		Prefab("Settings/AboutPanel", about.gameObject);
		settings.aboutButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => (about = Shown<AboutPanel>()) != null && about.popup.visible));

		// Each back press closes only the topmost window: About first while settings stays
		// visible, then settings.
		AndroidBtnBack.OnClick();
		Assert.True(EngineHost.RunUntil(() => !about.popup.visible));
		Assert.True(settings.popup.visible);

		AndroidBtnBack.OnClick();
		Assert.True(EngineHost.RunUntil(() => !settings.popup.visible));
	}
	#endregion

	#region Feedback
	[Fact]
	public void FeedbackShowsTheConversationAndSendsWhatThePlayerWrites()
	{
		// The server lists the newest entry first (88, then 87). The panel is expected to show its
		// welcome text and then the two entries oldest first.
		server.Reply("feedback/get/", "{\"_d\":{\"ret\":0,\"data\":[{\"id\":88,\"type\":1,\"content\":\"We fixed it.\"},{\"id\":87,\"type\":0,\"content\":\"My coins are gone\"}]}}");
		server.Reply("feedback/submit/", "{\"_d\":{\"ret\":0}}");
		FeedbackPanel panel = FeedbackPrefab();
		SettingsPanel settings = OpenSettings();

		settings.feedbackButton.onClick.Invoke();
		// Three bubbles are the local welcome plus the two from the server; one more frame runs
		// before they are read.
		Assert.True(EngineHost.RunUntil(() => (panel = Shown<FeedbackPanel>()) != null && Bubbles(panel).Count == 3));
		EngineHost.Step();

		Assert.Equal("30", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["limit"]);
		Assert.Equal(new[] { "1:" + Language.GetText("Feedback.welcome"), "0:My coins are gone", "1:We fixed it." }, Bubbles(panel));
		// The highest id seen (88) is stored; UnreadAdminReplyLightsTheSettingsBadge shows this
		// value deciding whether the badge lights.
		Assert.Equal(88, UserPrefs.GetInt("Feedback.ID"));
		// The settings container is hidden while feedback is in front.
		Assert.False(settings.container.activeSelf);

		panel.inputField.text = "Thanks!";
		panel.submitButton.onClick.Invoke();
		// A send adds two bubbles, the player's text (type 0) and the success reply (type 1),
		// taking the count from 3 to 5, and then clears the input.
		Assert.True(EngineHost.RunUntil(() => Bubbles(panel).Count == 5));

		Assert.Equal("Thanks!", server.Requests.Find(r => r.Cgi == "feedback/submit/").Form["content"]);
		Assert.Equal(new[] { "0:Thanks!", "1:" + Language.GetText("Feedback.feedSuccess") }, Bubbles(panel).GetRange(3, 2));
		Assert.Equal(string.Empty, panel.inputField.text);
	}

	[Fact]
	public void FailedFeedbackSubmitGivesTheTextBack()
	{
		server.Reply("feedback/get/", "{\"_d\":{\"ret\":0,\"data\":[]}}");
		// An HTTP 500 with a body that is not JSON makes the submit fail.
		server.Reply("feedback/submit/", "busy", 500);
		FeedbackPanel panel = FeedbackPrefab();
		OpenSettings().feedbackButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => (panel = Shown<FeedbackPanel>()) != null && Bubbles(panel).Count == 1));

		panel.inputField.text = "Where is my chest?";
		panel.submitButton.onClick.Invoke();
		// The input is cleared on send, so a text that is not empty after the request means the
		// panel put the player's text back.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "feedback/submit/") && panel.inputField.text != string.Empty));

		Assert.Equal("Where is my chest?", panel.inputField.text);
		Assert.Single(Bubbles(panel));
		// Only the welcome bubble remains, and exactly one tip is queued for the failure.
		Assert.Single(QueuedTips());
	}

	[Fact]
	public void DebugCommandInTheFeedbackBoxIsRunNotSent()
	{
		server.Reply("feedback/get/", "{\"_d\":{\"ret\":0,\"data\":[]}}");
		FeedbackPanel panel = FeedbackPrefab();
		OpenSettings().feedbackButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => (panel = Shown<FeedbackPanel>()) != null && Bubbles(panel).Count == 1));
		// The current flag is kept so that the assertions hold whatever state earlier tests left.
		bool fps = FeedbackPanel.Commond.showFPS;

		panel.inputField.text = "@fps";
		panel.submitButton.onClick.Invoke();
		EngineHost.Step();

		// "@fps" flips showFPS and stores the new state as 1 or 0 in Debug.FPS: from false it
		// becomes true and 1. No feedback request is sent.
		Assert.Equal(!fps, FeedbackPanel.Commond.showFPS);
		Assert.Equal(fps ? 0 : 1, PlayerPrefs.GetInt("Debug.FPS"));
		Assert.Equal(string.Empty, panel.inputField.text);
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "feedback/submit/");
		FeedbackPanel.Commond.OnFPS();
	}

	[Fact]
	public void TheLogCommandShowsTheLoggerWithTheGamesLogUntilItIsClosed()
	{
		Prefab("Prefabs/Common/Logger", root =>
		{
			Logger logger = root.AddComponent<Logger>();
			Fill(logger);
			logger.textList = new[] { Node("Text", root, typeof(Text)).GetComponent<Text>() };
		});

		// ExcuteCommond returns true when it takes the text as a command; the upper-case "@LOG" is
		// accepted and records Debug.Logger as 1.
		Assert.True(FeedbackPanel.Commond.ExcuteCommond("@LOG"));
		Logger shown = Shown<Logger>();
		Assert.NotNull(shown);
		Assert.Equal(1, PlayerPrefs.GetInt("Debug.Logger"));

		// the game has quit; started again, it logs, and the logger shows it
		UnityEngine.Object.Destroy(Shown<GameController>().gameObject);
		// Unity destroys objects at the end of the frame, so a Step is needed before a second
		// GameController can replace the first.
		EngineHost.Step();
		GameController next = new GameObject("GameController").AddComponent<GameController>();
		next.SendMessage("OnApplicationPause", true);
		Assert.Contains("Game Pause:", shown.textList[0].text);

		shown.OnClose();
		EngineHost.Step();
		Assert.Null(Shown<Logger>());
		Assert.False(FeedbackPanel.Commond.showLogger);
	}

	[Theory]
	[InlineData(0, true)]
	[InlineData(88, false)]
	public void UnreadAdminReplyLightsTheSettingsBadge(int seenId, bool badge)
	{
		// With seenId 0 the reply's id 88 is newer, so the badge lights and UpdateNoticeNum fires;
		// with seenId 88 nothing is new, so there is no badge and no event.
		UserPrefs.SetInt("Feedback.ID", seenId);
		server.Reply("feedback/get/", "{\"_d\":{\"ret\":0,\"data\":[{\"id\":88,\"type\":1,\"content\":\"We fixed it.\"}]}}");

		Assert.True(Run(FeedbackPanel.InitNotice()));

		// InitNotice asks for only the latest entry (limit 1), while the feedback panel itself
		// asks for 30.
		Assert.Equal("1", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["limit"]);
		Assert.Equal(badge, SettingsPanel.feedbackNoticeVisible);
		Assert.Equal(badge, events.Contains("UpdateNoticeNum"));
	}
	#endregion

	#region Help and notices
	[Fact]
	public void HelpListsEachQuestionWithItsAnswer()
	{
		HelpPanel help = Part<HelpPanel>(null, "HelpPanel", typeof(Popup));
		help.popup = FadePopup(help.gameObject);
		HelpListItem item = Node("HelpItem", null, typeof(LayoutElement)).AddComponent<HelpListItem>();
		item.questionText = Node("Question", Node("Q", item.transform).transform, typeof(Text)).GetComponent<Text>();
		item.answerText = Node("Answer", Node("A", item.transform).transform, typeof(Text)).GetComponent<Text>();
		help.itemPrefab = Prefab("Settings/HelpItem", item.gameObject);
		Prefab("Settings/HelpPanel", help.gameObject);
		SettingsPanel settings = OpenSettings();

		settings.helpButton.onClick.Invoke();
		// childCount counts direct children, one per question row, so 2 means both rows are built;
		// settings' container is hidden behind help.
		Assert.True(EngineHost.RunUntil(() => (help = Shown<HelpPanel>()) != null && help.list.childCount == 2));

		HelpListItem[] rows = help.list.GetComponentsInChildren<HelpListItem>();
		Assert.Equal("How do I protect my island?", rows[1].questionText.text);
		Assert.Equal("Win shields on the wheel. A shield blocks one attack.", rows[1].answerText.text);
		Assert.True(help.popup.visible);
		Assert.False(settings.container.activeSelf);
	}

	static UIInform InformPrefab()
	{
		// The returned component belongs to the registered prefab, not to a shown notice; tests
		// get the shown one with Shown.
		UIInform inform = Part<UIInform>(null, "UI_Inform", typeof(Popup));
		FadePopup(inform.gameObject);
		return Prefab("Confirm/UI_Inform", inform.gameObject).GetComponent<UIInform>();
	}

	[Fact]
	public void AttackOnThePlayerShowsWhoAttackedUntilLogout()
	{
		InformPrefab();
		// With Playing the notice shows at once; AttackNoticeWaitsForTheGame uses Loading and
		// expects nothing to be shown.
		Global.gameStatus = GameStatus.Playing;

		Assert.True(Run(UIInform.Show(HandleType.Shield, "Bob")));
		UIInform inform = Shown<UIInform>();

		Assert.Equal("Bob attacked you, but your shield held.", inform.content.text);
		Assert.True(EngineHost.RunUntil(() => inform.GetComponent<Popup>().visible));
		// While the notice is up, the newbie guide's click and swipe is off, and Hide turns it
		// back on.
		Assert.False(NewbieGuide.clickAndSwipeEnabled);

		inform.Hide();
		Assert.True(NewbieGuide.clickAndSwipeEnabled);
		EventCenter.Invoke("Logout", null);
		EngineHost.Step();
		// Logout destroys the notice; Unity's overloaded == makes a destroyed component compare
		// equal to null, which is why == null is used here rather than Assert.Null.
		Assert.True(inform == null);
	}

	[Fact]
	public void AttackNoticeWaitsForTheGame()
	{
		InformPrefab();
		Global.gameStatus = GameStatus.Loading;

		Assert.True(Run(UIInform.Show(HandleType.Attack, "Bob")));

		Assert.Null(Shown<UIInform>());
	}
	#endregion

	#region Rename
	/// <summary>
	/// Builds UI_ChangeName, plus a UI_Menu whose ChangeName node is what UIMenu.ChangeNameBtn is
	/// checked against. The menu goes into UIMenu's static root by reflection, and UIChangeName's
	/// non-public static Init coroutine is run through reflection before the shown clone is
	/// returned. If Init is renamed or made public, GetMethod returns null and the call throws.
	/// </summary>
	UIChangeName OpenRename()
	{
		UIChangeName rename = Part<UIChangeName>(null, "UI_ChangeName");
		rename.popUp.type = PopupType.Fade;
		Prefab("SmallFunction/UI_ChangeName", rename.gameObject);
		GameObject menu = Node("UI_Menu", null);
		UIMenu uiMenu = menu.AddComponent<UIMenu>();
		uiMenu.changeName = Node("ChangeName", menu.transform);
		Set(typeof(UIMenu), "root", menu);
		Assert.True(Run((IEnumerator)typeof(UIChangeName).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)));
		return Shown<UIChangeName>();
	}

	[Fact]
	public void RenameSendsTheNewNameAndHidesTheRenameButton()
	{
		server.Reply("userinfo/update", "{\"_d\":{\"ret\":0}}");
		UIChangeName rename = OpenRename();

		rename.inputField.text = "Bob";
		rename.Change();
		// The nick changes only after the server answers ret 0, so waiting on it waits for the
		// reply.
		Assert.True(EngineHost.RunUntil(() => Global.userData.nick == "Bob"));

		LoopbackServer.Request request = server.Requests.Find(r => r.Cgi == "userinfo/update");
		Assert.Equal("Bob", request.Form["name"]);
		Assert.Equal("1", request.Form["cur_flag"]);
		// cur_flag and cur_pic are sent with the name; cur_pic is the head 3 seeded by the
		// constructor.
		Assert.Equal("3", request.Form["cur_pic"]);
		Assert.False(UIMenu.ChangeNameBtn.activeSelf);
		Assert.Equal("true", PlayerPrefs.GetString("HasChangeName"));
		Assert.Equal(new[] { Language.GetText("UI.menu.changename.changeSuccess") }, QueuedTips());
	}

	/// <summary>
	/// An empty name is refused before any request and queues the noInput tip. "Bob" with ret -3 is
	/// sent but refused by the server. In both cases the nick and the rename button stay.
	/// </summary>
	[Theory]
	[InlineData("", "{\"_d\":{\"ret\":0}}")]
	[InlineData("Bob", "{\"_d\":{\"ret\":-3}}")]
	public void EmptyOrRefusedNameKeepsTheOldName(string name, string reply)
	{
		server.Reply("userinfo/update", reply);
		UIChangeName rename = OpenRename();

		rename.inputField.text = name;
		rename.Change();
		// The result is not asserted; with ret -3 this only waits until some tip is queued or the
		// frame limit passes.
		EngineHost.RunUntil(() => QueuedTips().Count > 0);

		Assert.Equal("Captain Ann", Global.userData.nick);
		Assert.True(UIMenu.ChangeNameBtn.activeSelf);
		Assert.Equal(name.Length > 0, server.Requests.Exists(r => r.Cgi == "userinfo/update"));
		if (name.Length == 0) Assert.Equal(new[] { Language.GetText("UI.menu.changename.noInput") }, QueuedTips());
	}
	#endregion
}
