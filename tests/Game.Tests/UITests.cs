/*
 * Exercises the shared UI layer by building small scenes of GameObjects and components, calling
 * the game's static entry points (tips, panels, popups, the menu, the back key, the way in and
 * reward effects), then advancing the engine with EngineHost.Step or RunUntil until a condition
 * holds. The constructor starts the host against a LoopbackServer and the shop fixtures, and
 * Dispose raises "Logout", clears the host and disposes the server, so every test begins from the
 * same state. Builders such as Hud, Menu, Window and GainEffectScene assemble the object trees the
 * components are given before they initialize. The server's recorded requests let tests check that
 * nothing was downloaded or that a report was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;
using static ShopTests;

// The shared UI's jobs: top tips, queued tips, the confirm panel, popups hiding the HUD, the HUD's data, VIP names,
// the back key, the menu's items, the way in (UIToPlay) and the reward effect.
[Collection("Engine")]
public class UITests : IDisposable
{
	/// <summary>
	/// xUnit constructs the class anew for each test, so each test gets its own loopback server and
	/// an empty request log.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();

	public UITests()
	{
		// The host is started against this test's server before the shop fixtures start.
		GameTestHost.Start(server);
		ShopTests.Start();
	}

	public void Dispose()
	{
		// Logout is raised while the host still exists, before Clear tears it down and the server
		// is closed.
		EventCenter.Invoke("Logout");
		GameTestHost.Clear();
		server.Dispose();
	}

	#region Top tips and queued tips
	[Fact]
	public void TopTipsShowOneAfterAnotherAndARepeatedTipOnlyOnce()
	{
		var seen = new List<string>();
		TopTip.Show("Saved");
		TopTip.Show("Sent");
		TopTip.Show("Saved");

		// The predicate never returns true, so RunUntil samples all 300 steps; each step records
		// the visible tip only when it differs from the last recorded one, so a tip held over many
		// frames counts once.
		EngineHost.RunUntil(() =>
		{
			// Empty strings are skipped so frames between tips add nothing.
			foreach (string text in ShownTips().Where(t => t.Length > 0))
				if (seen.Count == 0 || seen[seen.Count - 1] != text) seen.Add(text);
			return false;
		}, 300);

		// The third Show("Saved") produced no entry: only the two distinct tips appear, in the
		// order they were shown.
		Assert.Equal(new[] { "Saved", "Sent" }, seen);
		// After the 300 steps no tip remains on screen.
		Assert.Empty(ShownTips());
	}

	[Fact]
	public void QueuedTipsAreShownOneAtATimeUntilEachIsClosed()
	{
		// The Tips prefab is registered with its Popup and TipsPanel, and its popup and text
		// fields are wired by hand.
		GameObject root = Prefab("SmallFunction/Tips", typeof(Popup), typeof(TipsPanel));
		TipsPanel tips = root.GetComponent<TipsPanel>();
		tips.popup = FadePopup(root);
		tips.tittle = AddText(root, "Title");
		tips.content = AddText(root, "Content");

		TipsPanel.Show("Login failed", "Error");
		// This second tip has no title and waits behind the first.
		TipsPanel.Show("Try again");
		Assert.True(EngineHost.RunUntil(() => Shown<TipsPanel>() != null));
		TipsPanel shown = Shown<TipsPanel>();
		Assert.True(EngineHost.RunUntil(() => shown.popup.visible));
		Assert.Equal("Login failed", shown.content.text);
		Assert.Equal("Error", shown.tittle.text);

		// Hiding the first tip brings up the queued one on the same panel instance.
		shown.Hide();
		Assert.True(EngineHost.RunUntil(() => shown.content.text == "Try again" && shown.popup.visible));
		// The second tip gave no title, so the title from the first tip is cleared to an empty
		// string.
		Assert.Equal(string.Empty, shown.tittle.text);
		shown.Hide();
		// With the queue empty, the last Hide deactivates the panel's object.
		Assert.True(EngineHost.RunUntil(() => !shown.gameObject.activeSelf));
	}
	#endregion

	#region Confirm panel
	/// <summary>
	/// Registers the confirm prefab, runs Show to completion and returns the instance it displayed.
	/// </summary>
	ConfirmPanel ShowConfirm(ConfirmParms parms)
	{
		ConfirmPanelPrefab();
		Assert.True(Run(ConfirmPanel.Show(parms)));
		return Shown<ConfirmPanel>();
	}

	[Theory]
	[InlineData(false, 1, 0)]
	[InlineData(true, 0, 1)]
	public void TheConfirmPanelConfirmsOrSharesAsTheToggleSaysAndRemembersIt(bool share, int confirmed, int shared)
	{
		Global.userData.guide = 0;
		int confirms = 0, shares = 0;
		// The JSON {"share":1} is what the asserts below tie to the share toggle being visible and
		// already on.
		var parms = new ConfirmParms(JsonMapper.ToObject("{\"share\":1}"))
		{
			content = "You stole 5,000\\ncoins",
			OnConfirm = () => confirms++,
			OnShare = () => shares++,
		};
		ConfirmPanel panel = ShowConfirm(parms);
		// The C# literal holds a backslash followed by n; the panel shows it as a real line break.
		Assert.Equal("You stole 5,000\ncoins", panel.content.text);
		Assert.True(panel.shareToggle.gameObject.activeSelf);
		Assert.True(panel.shareToggle.isOn);

		// Rows: toggle off means one OnConfirm and no OnShare; toggle on means one OnShare and no
		// OnConfirm.
		panel.shareToggle.isOn = share;
		panel.confirmButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => !panel.gameObject.activeSelf));

		Assert.Equal(confirmed, confirms);
		Assert.Equal(shared, shares);
		// The static ShareIsOn keeps the last choice after the panel closes.
		Assert.Equal(share, ConfirmPanel.ShareIsOn);
	}
	#endregion

	#region Popups and the HUD
	/// <summary>
	/// Builds the UI_Main prefab under assets: Right and Left children of 200x100, their named
	/// children, three shield images, the money and star texts and an ObjectCache, then initializes
	/// UIMain and steps once so it starts.
	/// </summary>
	static UIMain Hud()
	{
		GameObject hud = Node("UI_Main", assets);
		GameObject right = Node("Right", hud), left = Node("Left", hud);
		right.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 100);
		left.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 100);
		foreach (string name in new[] { "Shield", "Star", "StarFly", "ShieldEffect", "ShieldExpo", "ShieldCrash" }) Node(name, right);
		foreach (string name in new[] { "Money", "BuyArea", "CoinFly" }) Node(name, left);
		UIMain main = hud.AddComponent<UIMain>();
		main.shieldDisplay = Enumerable.Range(1, 3).Select(i => Node("Shield" + i, right, typeof(Image)).GetComponent<Image>()).ToArray();
		main.moneyDisplay = AddText(left, "MoneyText");
		main.starsDisplay = AddText(right, "StarText");
		ObjectCache cache = hud.AddComponent<ObjectCache>();
		cache.objects = new UnityEngine.Object[] { new Sprite { name = "dun" }, new Sprite { name = "dundisable1" }, new GameObject("CoinFly"), new GameObject("ShieldTale") };
		// The prefab is registered before Initialize, which returns the live HUD through
		// UIMain.uimain.
		Global.assets.uiMainPrefab = hud;
		UIMain.Initialize();
		EngineHost.Step();
		return UIMain.uimain;
	}

	[Fact]
	public void TheHudShowsTheGameDataItIsSent()
	{
		UIMain hud = Hud();
		Global.userData.money = 1234567;
		Global.userData.stars = 42;
		Global.islandData.shield = 2;

		// The event name is used as the code spells it.
		EventCenter.Invoke("MainPeoperty");

		Assert.Equal(Utils.FormatNum(1234567), hud.moneyDisplay.text);
		Assert.Equal("42", hud.starsDisplay.text);
		// A shield value of 2 lights the first two of the three shield images and leaves the third
		// off.
		Assert.Equal(new[] { true, true, false }, hud.shieldDisplay.Select(s => s.enabled));
	}

	[Fact]
	public void AnOpenPopupHidesTheHudAndItsCloseBringsItBack()
	{
		UIMain hud = Hud();
		// The HUD is switched on and the test waits for input to be accepted before opening a
		// popup.
		EventCenter.Invoke("UIMainToggle", true);
		Assert.True(EngineHost.RunUntil(() => Global.interactable));
		GameObject go = Node("Panel", null);
		Popup popup = FadePopup(go);
		go.SetActive(true);
		EngineHost.Step();

		// Showing the popup marks a popup as active and hides the HUD, whose Right group is
		// deactivated over the following steps.
		Assert.True(Run(popup.Show()));
		Assert.True(Popup.popupActive);
		Assert.False(Global.mainUIVisible);
		Assert.True(EngineHost.RunUntil(() => !hud.transform.FindChild("Right").gameObject.activeSelf));

		// Hiding reverses all of it at once and deactivates the panel's own object.
		Assert.True(Run(popup.Hide()));
		Assert.False(Popup.popupActive);
		Assert.True(Global.mainUIVisible);
		Assert.True(hud.transform.FindChild("Right").gameObject.activeSelf);
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void OnlyTheLastThreeClosedPopupsAreKept()
	{
		var popups = new List<Popup>();
		for (int i = 0; i < 4; i++)
		{
			GameObject go = Node("Panel" + i, null);
			// Each panel is created inactive and activated only after its popup is attached.
			go.SetActive(false);
			popups.Add(FadePopup(go));
			go.SetActive(true);
		}
		EngineHost.Step();

		foreach (Popup popup in popups)
		{
			Assert.True(Run(popup.Show()));
			Assert.True(Run(popup.Hide()));
		}
		EngineHost.Step();

		// Four popups were closed and only three are kept, so the first one is destroyed; Unity's
		// overloaded == reports a destroyed object as null.
		Assert.True(popups[0] == null);
		Assert.True(popups.Skip(1).All(p => p != null));
	}
	#endregion

	#region Side menu
	/// <summary>
	/// Builds the UI_Menu prefab: a Container popup with its items and notices, a Foot button, the
	/// Items group holding a Shop entry, and a Name block, assigning each named field with Set,
	/// then initializes UIMenu and returns the shown instance.
	/// </summary>
	static UIMenu Menu()
	{
		GameObject root = Node("UI_Menu", assets);
		UIMenu menu = root.AddComponent<UIMenu>();
		GameObject container = Node("Container", root, typeof(Popup));
		Node("ClickArea", container);
		Node("Icon", Node("Shape", Node("Foot", root, typeof(Button))));
		menu.uiAppear = Node("Items", container, typeof(UIGroupAppear)).GetComponent<UIGroupAppear>();
		AddText(Node("Label", Node("Shop", menu.uiAppear.gameObject)), "Text");
		foreach (string field in new[] { "inviteItem", "spinsItem", "dailyBounusItem", "badGuysItem", "leaderboardItem", "mapItem", "mapNotice", "mapCollect",
			"buildNotice", "petNotice", "inviteNotice", "spinsNotice", "messageNotice", "dailyBonusNotice", "settingsNotice", "menuNotice", "changeName", "optionPet" })
			Set(menu, field, Node(field, container));
		foreach (string field in new[] { "mapNoticeText", "buildNoticeText", "inviteNoticeText", "spinsNoticeText", "dailyBonusNoticeText", "settingsNoticeText",
			"messageNoticeText", "nick", "money", "diamond", "tili", "level" })
			Set(menu, field, AddText(container, field));
		menu.head = Node("Head", container, typeof(Image), typeof(HeadImage)).GetComponent<HeadImage>();
		GameObject name = Node("Name", container, typeof(UIMenuName));
		AddText(name, "Text").gameObject.AddComponent<LayoutElement>();
		foreach (string field in new[] { "vip", "pencil" }) Set(name.GetComponent<UIMenuName>(), field, Node(field, name, typeof(Image)));
		Set(name.GetComponent<UIMenuName>(), "headBG", Node("HeadBG", name, typeof(Image)).GetComponent<Image>());
		Set(menu, "myName", name.GetComponent<UIMenuName>());
		Global.assets.uiMenuPrefab = root;
		UIMenu.Initialize();
		EngineHost.Step();
		return Shown<UIMenu>();
	}

	[Fact]
	public void TheMenuOpensWithThePlayersDataAndTheBackKeyClosesIt()
	{
		MainCamera();
		// userData.head is counted from 1: head 2 picks heads[1], the sprite named head2.
		Global.assets.heads = new[] { new Sprite { name = "head1" }, new Sprite { name = "head2" } };
		Global.userData.nick = "Ann";
		Global.userData.head = 2;
		Global.userData.money = 1234567;
		Global.userData.diamond = 42;
		UIMenu menu = Menu();
		// Listen records the arguments of every WindowChange and UIMainToggle raised from here on.
		var windows = Listen("WindowChange");
		var hud = Listen("UIMainToggle");

		menu.ToggleMenu();
		// Opening the menu raises exactly one UIMainToggle, with false, hiding the HUD.
		Assert.True(EngineHost.RunUntil(() => Global.interactable && hud.Count == 1));

		Assert.True(UIMenu.isShow);
		Assert.Equal("Ann", menu.nick.text);
		Assert.Equal(Utils.FormatNum(1234567), menu.money.text);
		Assert.Equal("42", menu.diamond.text);
		Assert.Equal("head2", menu.head.GetComponent<Image>().sprite.name);
		// Opening the menu registers it on the back stack under the name UI_Menu.
		Assert.Equal("UI_Menu", ((BackInfo)Assert.Single(windows)).name);
		Assert.False((bool)hud[0]);

		// The back key closes the menu, hides its Container and raises a second UIMainToggle, with
		// true.
		AndroidBtnBack.OnClick();
		Assert.True(EngineHost.RunUntil(() => hud.Count == 2 && !menu.transform.FindChild("Container").gameObject.activeSelf));
		Assert.False(UIMenu.isShow);
		Assert.True((bool)hud[1]);
	}

	[Fact]
	public void ANameTooWideForTheMenuIsCutAtItsLastSpaceAlsoAfterEmoji()
	{
		GameObject name = Node("Name", null, typeof(UIMenuName));
		Text text = AddText(name, "Text");
		text.gameObject.AddComponent<LayoutElement>();
		foreach (string field in new[] { "vip", "pencil" }) Set(name.GetComponent<UIMenuName>(), field, Node(field, name, typeof(Image)));
		Set(name.GetComponent<UIMenuName>(), "headBG", Node("HeadBG", name, typeof(Image)).GetComponent<Image>());
		name.SetActive(true);
		// Each emoji is a UTF-16 surrogate pair, so the six take 12 chars and the space sits at
		// index 12; the cut must land there without splitting a pair.
		text.text = "\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600 Ann";

		name.GetComponent<UIMenuName>().UpdateStatus();

		Assert.Equal("\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600", text.text);
	}
	#endregion

	#region Head pictures
	[Fact]
	public void AHeadPictureIsReadBackFromTheDiskCacheAfterARestart()
	{
		// The cache file is named after the MD5 of the URL.
		string url = server.BaseUrl + "pictures/ann.png", md5 = Utils.StringToMD5(url);
		// what an earlier run left in the disk cache: the picture, and its entry in the cache's list
		System.IO.Directory.CreateDirectory(Env.dataPath + "img_cache/used_time_text");
		System.IO.File.WriteAllBytes(Env.dataPath + "img_cache/" + md5 + ".png", new Texture2D(4, 6).EncodeToPNG());
		// The list entry pairs that MD5 with the current local time stamp.
		System.IO.File.WriteAllText(Env.dataPath + "img_cache/used_time_text/CacheTextureList", md5 + "=" + NewDays.LocalTimeStamp + "\n");
		GameObject go = Node("Head", null, typeof(Image), typeof(HeadImage));
		go.SetActive(true);

		go.GetComponent<HeadImage>().SetHead(0, url);
		Image head = go.GetComponent<Image>();
		Assert.True(EngineHost.RunUntil(() => head.sprite != null));

		// A height of 6 proves the 4x6 picture came from disk, and the empty request log proves
		// nothing was downloaded.
		Assert.Equal(6, head.sprite.texture.height);
		Assert.Empty(server.Requests);
	}

	[Fact]
	public void AHeadPictureOnARawImageShowsTheDefaultHeadWhileLoadingThenThePicture()
	{
		string url = server.BaseUrl + "pictures/ann.png", md5 = Utils.StringToMD5(url);
		System.IO.Directory.CreateDirectory(Env.dataPath + "img_cache/used_time_text");
		System.IO.File.WriteAllBytes(Env.dataPath + "img_cache/" + md5 + ".png", new Texture2D(4, 6).EncodeToPNG());
		System.IO.File.WriteAllText(Env.dataPath + "img_cache/used_time_text/CacheTextureList", md5 + "=" + NewDays.LocalTimeStamp + "\n");
		// Only slot 26 of the 30 heads is filled, and the test expects that slot's texture while a
		// picture loads.
		Global.assets.heads = new Sprite[30];
		Global.assets.heads[26] = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
		GameObject go = Node("Head", null, typeof(RawImage), typeof(HeadImage));
		go.SetActive(true);
		RawImage head = go.GetComponent<RawImage>();

		// The default head is set synchronously, within the SetHead call, before any download
		// finishes.
		go.GetComponent<HeadImage>().SetHead(0, server.BaseUrl + "pictures/bob.png"); // not in the cache: it is downloaded
		Assert.Same(Global.assets.heads[26].texture, head.texture);

		// A second SetHead with a cached URL replaces the default once the file is read.
		go.GetComponent<HeadImage>().SetHead(0, url);
		Assert.True(EngineHost.RunUntil(() => head.texture != null && head.texture.height == 6));
	}
	#endregion

	#region VIP name
	/// <summary>
	/// Rows: vip gives the vip colour, the vipIcon badge and the vipHead frame; overdue keeps white
	/// with the overdueIcon badge and the normal frame; notVIP has no badge and the normal frame.
	/// </summary>
	[Theory]
	[InlineData(VIPStatus.vip, true, "vipIcon")]
	[InlineData(VIPStatus.overdue, true, "overdueIcon")]
	[InlineData(VIPStatus.notVIP, false, null)]
	public void AVipNameIsRedWithItsBadgeAndTheHeadFrameFollows(VIPStatus status, bool badge, string icon)
	{
		// The badge prefab is registered through Global.assets.vip; the name is expected to put a
		// copy of it under itself.
		GameObject badgePrefab = Node("VipBadge", assets, typeof(Image), typeof(Button), typeof(VIPImgAsset));
		VIPImgAsset art = badgePrefab.GetComponent<VIPImgAsset>();
		art.vipIcon = new Sprite { name = "vipIcon" };
		art.overdueIcon = new Sprite { name = "overdueIcon" };
		art.vip = new Sprite { name = "vipHead" };
		art.normal = new Sprite { name = "normalHead" };
		Global.assets.vip = art;
		GameObject go = Node("Nick", null);
		Text nick = go.AddComponent<Text>();
		nick.color = Color.white;
		VIPName name = go.AddComponent<VIPName>();
		Image head = Node("Head", null, typeof(Image)).GetComponent<Image>();
		Set(name, "head", head);
		go.SetActive(true);

		name.SetVIPStatus(status);

		Assert.Equal(status == VIPStatus.vip ? VIPName.vipColor : Color.white, nick.color);
		// The badge is found as the single child Image that carries a VIPImgAsset.
		Image shown = go.GetComponentsInChildren<Image>(true).Single(i => i.GetComponent<VIPImgAsset>() != null);
		Assert.Equal(badge, shown.gameObject.activeSelf);
		if (badge) Assert.Equal(icon, shown.sprite.name);
		Assert.Equal(status == VIPStatus.vip ? "vipHead" : "normalHead", head.sprite.name);
	}

	[Fact]
	public void AVipNameTooWideIsCutAtItsLastSpaceAlsoAfterEmoji()
	{
		Global.assets.vip = Node("VipBadge", assets, typeof(Image), typeof(Button), typeof(VIPImgAsset)).GetComponent<VIPImgAsset>();
		GameObject go = Node("Nick", null);
		((RectTransform)go.transform).sizeDelta = new Vector2(100, 30);
		Text nick = go.AddComponent<Text>();
		nick.text = "\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600 Ann";
		go.AddComponent<VIPName>();

		go.SetActive(true);

		Assert.True(EngineHost.RunUntil(() => nick.text == "\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600", 10));
	}
	#endregion

	#region Back key
	// A window as the panels register it: its close hides it and takes it off the back stack.
	static BackInfo Window(string name, List<string> closed)
	{
		// The close delegate records the window and raises CloseWindow, which takes it off the
		// back stack.
		var info = new BackInfo(name);
		info.close = () =>
		{
			closed.Add(name);
			EventCenter.Invoke("CloseWindow", new BackInfo(name));
		};
		// WindowChange pushes the window onto the back stack.
		EventCenter.Invoke("WindowChange", info);
		return info;
	}

	[Fact]
	public void AWindowClosedWithCleanListEmptiesTheBackStack()
	{
		EngineHost.Step();
		var closed = new List<string>();
		Window("UI_Shop", closed);
		Window("UI_DailyTask", closed);
		// Closing the top window with isCleanList set empties the whole stack, not only that
		// entry.
		EventCenter.Invoke("CloseWindow", new BackInfo("UI_DailyTask") { isCleanList = true });
		Global.gameStatus = GameStatus.Login;

		AndroidBtnBack.OnClick();

		// With the stack empty, the back key calls no window's close.
		Assert.Empty(closed);
	}
	#endregion

	#region Menu items, the way in, the reward effect
	[Fact]
	public void AMenuItemClosesTheMenuAndOpensItsPanel()
	{
		MainCamera();
		LoadCatalogue(server);
		ShopPrefabs();
		UIMenu menu = Menu();
		var hud = Listen("UIMainToggle");
		menu.ToggleMenu();
		Assert.True(EngineHost.RunUntil(() => Global.interactable && hud.Count == 1));
		// A ClickDelegate of type menuEvt is attached to the Shop item so its click goes through
		// the menu's event path.
		ClickDelegate shop = menu.uiAppear.transform.FindChild("Shop").gameObject.AddComponent<ClickDelegate>();
		shop.type = "menuEvt";

		shop.click();
		// One click closes the menu, opens the shop and sends a report to report/unity.
		Assert.True(EngineHost.RunUntil(() => UIShop.active && server.Requests.Any(r => r.Cgi == "report/unity")));

		Assert.False(UIMenu.isShow);
		// The report's form field type is openPay.
		Assert.Equal("openPay", server.Requests.Single(r => r.Cgi == "report/unity").Form["type"]);
	}

	[Fact]
	public void TheWayInShowsAndItsGoButtonTakesTheCameraFromTheIslandToPlay()
	{
		GameCamera camera = MainCamera();
		// Both the current and the destination camera status are set to Island through the named
		// private fields.
		Set(camera, "mStatus", CameraStatus.Island);
		Set(camera, "mDestStatus", CameraStatus.Island);
		GameObject root = Prefab("ToPlay/UI_ToPlay", typeof(Popup), typeof(UIToPlay));
		FadePopup(root);
		var windows = Listen("WindowChange");

		UIToPlay.Show();
		Assert.True(EngineHost.RunUntil(() => Popup.popupActive));
		// The panel is registered on the back stack under its instantiated clone's name.
		Assert.Equal("UI_ToPlay(Clone)", ((BackInfo)Assert.Single(windows)).name);

		Shown<UIToPlay>().Go();
		// Go moves the camera to ToPlay and then closes the popup.
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToPlay));
		Assert.True(EngineHost.RunUntil(() => !Popup.popupActive));
	}

	// The build's Common/UIEffect (its dim mask and Spine) and Common/GainEffect prefabs, and the scene's GainEffect object.
	static void GainEffectScene()
	{
		// The effect camera is set before the UIEffect part is built.
		Global.uiEffectCamera = new GameObject("UI Effect Camera", typeof(Camera)).GetComponent<Camera>();
		UIEffect effect = Part<UIEffect>(null, "UIEffect");
		effect.mask = Node("Mask", effect, typeof(Image)).AddComponent<FadeImage>();
		effect.spineController.spine = effect.spineController.gameObject.AddComponent<Spine.Unity.SkeletonGraphic>();
		// Both prefabs are registered under their resource paths, and the scene's GainEffect
		// object is activated and stepped once so it starts.
		GameTestHost.Prefab("Prefabs/Common/UIEffect", effect.gameObject);
		GameTestHost.Prefab("Prefabs/Common/GainEffect", Node("Background", null));
		Node("GainEffect", null, typeof(GainEffectModel)).SetActive(true);
		EngineHost.Step();
	}

	[Fact]
	public void TheScreenIsDimmedBehindEachRewardAndClearedWhenItCloses()
	{
		GainEffectScene();
		UserProperty first = UserProperty.Add(JsonMapper.ToObject("{\"heart\":1}"));
		Assert.True(EngineHost.RunUntil(() => GainEffectModel.active));
		Image mask = GainEffectModel.Instance.uiEffect.mask.GetComponent<Image>();
		// The mask is fully opaque while the first reward shows.
		Assert.True(EngineHost.RunUntil(() => mask.color.a == 1));
		GainEffectModel.Instance.BtnHide.onClick.Invoke();
		Assert.True(Run(first.WaitForCompletion()));
		// Once the reward completes, the mask is back to transparent.
		Assert.Equal(0, mask.color.a);

		UserProperty.Add(JsonMapper.ToObject("{\"fish\":1}"));
		Assert.True(EngineHost.RunUntil(() => GainEffectModel.active));
		// A later reward dims the screen again, so the clearing does not stick.
		Assert.True(EngineHost.RunUntil(() => mask.color.a > 0));
	}

	[Fact]
	public void AddedGoodsArePlayedOneEffectAtATimeEachClosedByItsButton()
	{
		GainEffectScene();
		Global.userData.heart = 1;
		Global.userData.fishCount = 0;

		UserProperty added = UserProperty.Add(JsonMapper.ToObject("{\"heart\":3,\"fish\":2}"));
		Assert.True(EngineHost.RunUntil(() => GainEffectModel.active));
		Text msg = GainEffectModel.Instance.uiEffect.msg;
		// Both goods are applied at once, before any effect closes: heart 1 + 3 = 4 and fish 0 + 2
		// = 2.
		Assert.Equal(4, Global.userData.heart);
		Assert.Equal(2, Global.userData.fishCount);
		Assert.Contains(PropertyUtils.PropertyName("heart") + " X 3", msg.text);

		GainEffectModel.Instance.BtnHide.onClick.Invoke();
		// Closing the heart effect brings up the fish effect while the effect stays active.
		Assert.True(EngineHost.RunUntil(() => msg.text.Contains(PropertyUtils.PropertyName("fish") + " X 2")));
		Assert.True(GainEffectModel.active);
		GainEffectModel.Instance.BtnHide.onClick.Invoke();
		// Only after the second close does the whole addition complete and the effect go inactive.
		Assert.True(Run(added.WaitForCompletion()));
		Assert.False(GainEffectModel.active);
	}

	[Fact]
	public void ARewardThatMakesAPlayerVipWithoutEffectsKeepsTheServersEnergy()
	{
		GainEffectScene();
		Global.wheelData.energy = 5;
		var energy = Listen("AddEnergy");

		// This is the case the test name describes: the reward grants vip and tili with
		// Settings(false, false).
		UserProperty added = UserProperty.Update(JsonMapper.ToObject("{\"vip\":2592000,\"tili\":30}")).Settings(false, false);
		Assert.True(Run(added.WaitForCompletion()));

		// A single AddEnergy is raised carrying the reward's 30, not the local energy of 5.
		Assert.Equal(30, ((System.Collections.Hashtable)Assert.Single(energy))["energy"]);
	}
	#endregion
}
