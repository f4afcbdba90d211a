/*
 * Runs the shop, payment, activity and reward code of the game inside a test engine host, against
 * a LoopbackServer that gives each CGI path a scripted reply and records every request. Each test
 * builds the UI it needs as prefabs under the inactive Assets root, using Node, Prefab and Part.
 * It then queues the server's replies, calls the game's static entry points and steps frames with
 * EngineHost.RunUntil. Finally it checks the recorded requests, Global.userData and the shown
 * widgets. The constructor starts the host with this instance's server and builds the shared
 * fixtures. Dispose undoes the static state in reverse order, so the next test in the serial
 * "Engine" collection starts clean.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The shop's, activities' and daily tasks' jobs: the shop and its tabs, goods bought with diamonds, diamond packs bought
// with real money (the billing stand-in never reports a purchase; where delivery is tested, the test reports one itself),
// first pay, quick payment, daily tasks, daily bonus, the activity bar, the online lottery, the notice board, the puzzle,
// pushed rewards, gift codes and the cash king.
[Collection("Engine")]
public class ShopTests : IDisposable
{
	/// <summary>
	/// The payment center's list reply, keyed by shop tab: diamond packs (buyType 2), money (0),
	/// energy as "tili" (1), goods bought with diamonds (5) and the first-pay pack (4). Worked
	/// numbers the tests rely on: diamond_500 with dis 1.2 credits 500 × 1.2 = 600 diamonds, and
	/// money_2 with quickDis 1.2 is offered as 50,000 × 1.2 = 60,000 money. speaker_5 gives 5
	/// speakers for 250 diamonds.
	/// </summary>
	const string Catalogue = "{\"_d\":{\"ret\":0,\"list\":{" +
		"\"diamond\":[{\"pid\":\"diamond_100\",\"buyType\":2,\"buyNum\":100,\"price\":\"0.99\"}," +
		"{\"pid\":\"diamond_500\",\"buyType\":2,\"buyNum\":500,\"price\":\"4.99\",\"dis\":1.2,\"quickDis\":1.1}]," +
		"\"money\":[{\"pid\":\"money_1\",\"buyType\":0,\"buyNum\":10000,\"price\":\"100\"}," +
		"{\"pid\":\"money_2\",\"buyType\":0,\"buyNum\":50000,\"price\":\"400\",\"quickDis\":1.2}]," +
		"\"tili\":[{\"pid\":\"tili_1\",\"buyType\":1,\"buyNum\":200,\"price\":\"200\"}]," +
		"\"item\":[{\"pid\":\"speaker_5\",\"buyType\":5,\"price\":\"250\",\"buyItem\":{\"speaker\":5}}," +
		"{\"pid\":\"vip_30\",\"buyType\":5,\"price\":\"300\",\"buyItem\":{\"vip\":30}}]," +
		"\"other\":[{\"pid\":\"first_pay\",\"buyType\":4,\"price\":\"1.99\",\"buyMoney\":50000,\"buyTili\":100}]}}}";

	/// <summary>
	/// xUnit builds a new instance of the class for each test, so every test gets its own server
	/// with an empty request log and no leftover replies.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Static so that other test classes can share the same root through ShopTests.Start and
	/// Prefab; each call to Start replaces it.
	/// </summary>
	internal static GameObject assets;

	public ShopTests()
	{
		// The host must be running with this server before Start builds fixtures that register
		// with it.
		GameTestHost.Start(server);
		Start();
	}

	// What the game has by the time its shop opens: a player, and StartScene's top-tip pool on the global canvas.
	internal static void Start()
	{
		// The uid also ends up in the puzzle's PlayerPrefs key that one test checks, so changing
		// it changes that expected key.
		Global.userData.uid = 1001;
		assets = new GameObject("Assets");
		// Kept inactive, so that Unity does not wake the components of any prefab built under it;
		// only the copies the game instantiates run their scripts.
		assets.SetActive(false);
		Global.assets.loadingPrefab = Node("Loading", assets);
		// The shop's object cache is a component on a node under the inactive root, reached by the
		// game through Global.assets.
		Global.assets.shopAssets = Node("ShopAssets", assets, typeof(ObjectCache)).GetComponent<ObjectCache>();
		// Builds the top-tip pool; ShownTips later reads the texts of the tips that the game
		// raised.
		TopTips();
	}

	public void Dispose()
	{
		// Logout comes first so that the game's modules drop their per-session data while the host
		// and the server still exist.
		EventCenter.Invoke("Logout");
		// UIDailyBonus keeps its model in a non-public static field, so it is cleared by
		// reflection; without this the next daily-bonus test would reuse the already rewarded
		// model.
		Set(typeof(UIDailyBonus), "mModel", null);
		UIPuzzle.mPuzzleData = null;
		// These static flags outlive the popups, and a true left behind would make the next puzzle
		// test see a popup as already showing or its assets as already loading.
		UIPuzzlePieceGet.visible = UIPuzzle.visible = PuzzleAssets.loading = false;
		GameTestHost.Clear();
		// The server is disposed last, after the host no longer drives any coroutine that could
		// still send to it.
		server.Dispose();
	}

	internal static Text AddText(GameObject root, string name)
	{
		// Adds a child node carrying a Text and returns that Text, so that the tests can wire it
		// into a serialized field.
		return Node(name, root, typeof(Text)).GetComponent<Text>();
	}

	// The build's prefab at a GameAssets path, kept out of the scene as an asset is (its copies get the messages).
	internal static GameObject Prefab(string path, params Type[] components)
	{
		// The node is named after the last path segment, so "Shop/UI_Shop" becomes a node
		// "UI_Shop" under Assets, registered at the full path.
		return GameTestHost.Prefab(path, Node(Path.GetFileName(path), assets, components));
	}

	bool Sent(string cgi)
	{
		// True as soon as any recorded request used this CGI path, whatever its form fields are.
		return server.Requests.Any(r => r.Cgi == cgi);
	}

	// What the game does after login (PaymentData.Init), with Google Play answering the product query in local prices.
	void LoadCatalogue() { LoadCatalogue(server); }

	/// <summary>
	/// The optional catalogue lets a test load a variant of the list, such as the quick-payment
	/// theory without vip_30.
	/// </summary>
	internal static void LoadCatalogue(LoopbackServer server, string catalogue = Catalogue)
	{
		// The first reply names "android" as the pay type; the second is the goods list that
		// PaymentData.Init fetches after it.
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[{\"type\":\"android\"}]}}");
		server.Reply("paycenter/list/", catalogue);
		PaymentData.Init();
		// Waits until the list reply has been parsed, which is when the "item" tab has goods,
		// before any product prices are fed in.
		Assert.True(EngineHost.RunUntil(() => PaymentData.GetItemList("item").Count > 0));
		// The object is named "Native", which is the name that GoogleReports' callers move away
		// from before reporting a purchase.
		AndroidNative native = new GameObject("Native").AddComponent<AndroidNative>();
		// Only the two diamond packs and first_pay get local prices here. Money, energy and
		// diamond goods keep the server's plain prices, which is why the shop shows "$0.99" for a
		// pack but "250" for the speakers.
		native.OnProductInfoBack("[{\"sku\":\"diamond_100\",\"price\":\"$0.99\"},{\"sku\":\"diamond_500\",\"price\":\"$4.99\"},{\"sku\":\"first_pay\",\"price\":\"$1.99\"}]");
		// IsDataBack is true once both the server list and the product prices are in; tests that
		// open shop panels depend on it.
		Assert.True(EngineHost.RunUntil(() => PaymentData.IsDataBack()));
	}

	static ShopListItem Item(string json)
	{
		// Builds a single shop entry straight from JSON, without a catalogue, for tests that trade
		// goods which are not on sale.
		return new ShopListItem(JsonMapper.ToObject(json));
	}

	#region Goods bought with diamonds
	[Fact]
	public void GoodsBoughtWithEnoughDiamondsAreExchangedWithTheServer()
	{
		// The reply carries the balance the server says is left; the test checks that the game
		// adopts it rather than computing 100 - 60 itself.
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":0,\"diamond\":40}}");
		Global.userData.diamond = 100;
		bool traded = false;
		// TRADE_GOODS_SUCC is raised only once the exchange reply has been applied, so waiting for
		// it waits for the whole trade.
		EventCenter.AddListener("TRADE_GOODS_SUCC", arg => traded = true);
		ShopListItem pack = Item("{\"pid\":\"fish_heart_1\",\"buyType\":6,\"price\":\"60\",\"buyItem\":{\"fish\":2,\"heart\":3}}");

		// With 100 diamonds against a price of 60, no confirmation popup is built, and the trade
		// goes straight to one exchange request.
		TradeController.TradeGoods(pack, null, ReportType.Shop, pack.buyType);
		Assert.True(EngineHost.RunUntil(() => traded));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("paycenter/exchange/", request.Cgi);
		Assert.Equal("fish_heart_1", request.Form["pid"]);
		// One portion is bought when no confirmation popup sets a count.
		Assert.Equal("1", request.Form["num"]);
		Assert.Equal(40, Global.userData.diamond);
	}

	[Fact]
	public void TheTradeConfirmationBuysAsManyPortionsAsTheDiamondsAllow()
	{
		LoadCatalogue();
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":0,\"diamond\":50}}");
		// UITradeVerify is the confirmation that lets the player pick how many portions to buy
		// before any exchange is sent.
		GameObject root = Prefab("Shop/UITradeVerify", typeof(Popup), typeof(UITradeVerify));
		FadePopup(root);
		UITradeVerify verify = root.GetComponent<UITradeVerify>();
		GameObject spine = Node("Spine", root);
		// The spine node is switched off while PropSpineController is added and wired, then
		// switched back on, so that the controller starts with its graphic already set.
		spine.SetActive(false);
		spine.AddComponent<PropSpineController>().spine = Node("Graphic", spine, typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>();
		spine.SetActive(true);
		Set(verify, "spine", spine.GetComponent<PropSpineController>());
		GameObject buttons = Node("Buttons", root, typeof(Image));
		Set(verify, "btnPlus", Node("Plus", buttons, typeof(Button)).GetComponent<Button>());
		Set(verify, "btnMinus", Node("Minus", buttons, typeof(Button)).GetComponent<Button>());
		foreach (string field in new[] { "count", "btnCount", "diamondLeft" }) Set(verify, field, AddText(root, field));
		// The confirmation plays its effect through the UI effect camera, which the test has to
		// create itself.
		Global.uiEffectCamera = new GameObject("UI Effect Camera", typeof(Camera)).GetComponent<Camera>();
		Global.userData.diamond = 800;
		bool traded = false;
		EventCenter.AddListener("TRADE_GOODS_SUCC", arg => traded = true);
		// Taken from the catalogue: 5 speakers per portion for 250 diamonds.
		ShopListItem speaker = PaymentData.GetPropItem("speaker");

		TradeController.TradeGoods(speaker, null, ReportType.Shop, speaker.buyType);
		Assert.True(EngineHost.RunUntil(() => Shown<UITradeVerify>() != null));
		UITradeVerify shown = Shown<UITradeVerify>();
		Text count = shown.transform.FindChild("count").GetComponent<Text>(), price = shown.transform.FindChild("btnCount").GetComponent<Text>();
		// One portion is shown at first: 5 speakers for 250.
		Assert.Equal("5", count.text);
		Assert.Equal("250", price.text);
		// Each press of plus, paired with its release, adds one portion. After three presses the
		// count is 5 × 3 = 15 speakers for 250 × 3 = 750 diamonds, the most that 800 diamonds
		// allow, since four portions would cost 1000.
		for (int i = 0; i < 3; i++) { shown.OnPlus(); shown.OnPlusCancel(); }
		Assert.Equal("15", count.text);
		Assert.Equal("750", price.text);
		// Changing the count stays local to the popup; nothing is sent before the buy button.
		Assert.False(Sent("paycenter/exchange/"));

		shown.OnBtnBuyClick();
		Assert.True(EngineHost.RunUntil(() => traded));
		// The form sends the number of portions (3), not the number of speakers (15), and the
		// balance then follows the server's reply, 800 - 750 = 50.
		Assert.Equal("3", server.Requests.Single(r => r.Cgi == "paycenter/exchange/").Form["num"]);
		Assert.Equal(50, Global.userData.diamond);
		// The confirmation hides itself once the trade has gone through.
		Assert.True(EngineHost.RunUntil(() => !shown.gameObject.activeSelf));
	}

	[Fact]
	public void RefusedExchangeKeepsTheDiamonds()
	{
		// The reply refuses with ret -1 but still carries a diamond count, and the test checks
		// that the game ignores that count.
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":-1,\"diamond\":40}}");
		Global.userData.diamond = 100;
		bool traded = false;
		EventCenter.AddListener("TRADE_GOODS_SUCC", arg => traded = true);

		TradeController.VerifyTradeGoods("fish_heart_1", 2);
		// Waits for the one request and for the loading spinner to clear, so the reply has been
		// handled before the checks.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !Global.loadingActive));
		// RunUntil with a condition that never holds just steps the given number of frames, here
		// 10, to let any late effect of the reply show up.
		EngineHost.RunUntil(() => false, 10);

		// A count passed to VerifyTradeGoods is sent as the num field.
		Assert.Equal("2", server.Requests[0].Form["num"]);
		Assert.False(traded);
		Assert.Equal(100, Global.userData.diamond);
	}

	[Fact]
	public void TooFewDiamondsOfferTheSmallestDiamondPackThatCoversTheShortfall()
	{
		LoadCatalogue();
		// UIPayVerify is the offer that appears instead of the trade when the diamonds fall short.
		GameObject root = Prefab("Shop/UIPayVerify", typeof(UIPayVerify));
		UIPayVerify verify = root.GetComponent<UIPayVerify>();
		Set(verify, "popUp", FadePopup(root));
		Set(verify, "count", AddText(root, "Count"));
		Set(verify, "price", AddText(root, "Price"));
		// With 30 diamonds against 250, the shortfall is 220. diamond_100's 100 diamonds cannot
		// cover it, so diamond_500's 500 diamonds is the smallest pack that can.
		Global.userData.diamond = 30;
		ShopListItem speaker = PaymentData.GetPropItem("speaker");

		TradeController.TradeGoods(speaker, null, ReportType.Shop, speaker.buyType);
		Assert.True(EngineHost.RunUntil(() => Shown<UIPayVerify>() != null));
		// One more frame lets the popup write the pack's count and price into its texts.
		EngineHost.Step();

		UIPayVerify shown = Shown<UIPayVerify>();
		Assert.Equal("500", shown.transform.FindChild("Count").GetComponent<Text>().text);
		// The price shown is the local price from the product query, not the server's "4.99".
		Assert.Equal("$4.99", shown.transform.FindChild("Price").GetComponent<Text>().text);
		// Offering a pack must not start the diamond trade itself.
		Assert.False(Sent("paycenter/exchange/"));
	}
	#endregion

	#region Real-money purchases
	[Fact]
	public void GooglePurchaseAnswersUnpaidAndTheGoodsAreNotTraded()
	{
		LoadCatalogue();
		// A successful order reply only opens the store purchase; the diamonds arrive only through
		// a delivery, which no one reports in this test.
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		Global.userData.diamond = 30;
		ShopListItem pack = PaymentData.GetItemList("diamond")[1];

		// The Quick source with "speaker_5" ties this pack purchase to the speaker trade that
		// should follow once the diamonds are delivered.
		PayController.Pay(pack, ReportType.Quick, "speaker_5");
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		// 300 frames give any delivery or follow-up trade ample time to appear; none must.
		EngineHost.RunUntil(() => false, 300);

		LoopbackServer.Request order = server.Requests.Single(r => r.Cgi == "androidPay/order/");
		Assert.Equal("diamond_500", order.Form["pid"]);
		// ReportType.Quick is sent as the src field "quick".
		Assert.Equal("quick", order.Form["src"]);
		Assert.False(Sent("androidPay/delivery/"));
		Assert.False(Sent("paycenter/exchange/"));
		Assert.Equal(30, Global.userData.diamond);
	}

	[Fact]
	public void PurchaseReportedWithoutGoogleReceiptIsRefused()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		Global.userData.diamond = 30;
		// The same path as a shop purchase, but here the test itself reports a transaction without
		// receipt data.
		PayController.Pay(PaymentData.GetItemList("diamond")[0], ReportType.Shop);
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 10);

		// Empty originalJson and signature stand for a report without a receipt. The game has to
		// report a deliveryFail and end the payment without asking the server to deliver anything.
		Shown<AndroidNative>().OnTransactionComplete("{\"sku\":\"diamond_100\",\"originalJson\":\"\",\"signature\":\"\"}");
		Assert.True(EngineHost.RunUntil(() => Sent("report/info")));

		Assert.Equal("deliveryFail", server.Requests.Single(r => r.Cgi == "report/info").Form["type"]);
		// The payment spinner must be down after the failure, or the player would stay blocked.
		Assert.False(PayController.loadingActive);
		Assert.False(Sent("androidPay/delivery/"));
		Assert.Equal(30, Global.userData.diamond);
	}

	[Fact]
	public void TencentPurchaseAnswersUnpaidWhenNobodyIsSignedIn()
	{
		server.Reply("tencentPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"M1\"}}");
		// The Tencent platform orders through tencentPay/order/ instead of androidPay/order/.
		Global.platform = Platform.Tencent;
		// A fresh TencentUserData holds no signed-in account.
		Global.tencentUserData = new TencentUserData();
		// PayController.Init picks up the platform set just above, so it has to run after
		// Global.platform is changed.
		PayController.Init();
		Global.userData.diamond = 30;
		ShopListItem pack = Item("{\"pid\":\"diamond_100\",\"buyType\":2,\"buyNum\":100,\"price\":\"6\"}");

		PayController.Pay(pack, ReportType.Shop);
		// The spinner goes up synchronously with Pay, before any reply is handled.
		Assert.True(PayController.loadingActive);
		Assert.True(EngineHost.RunUntil(() => !PayController.loadingActive));

		LoopbackServer.Request order = Assert.Single(server.Requests);
		Assert.Equal("tencentPay/order/", order.Cgi);
		Assert.Equal("diamond_100", order.Form["pid"]);
		// A top tip is raised to tell the player that the payment did not go through.
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<TopTip>());
		// 60 more frames check that the order is not retried and no diamonds are credited.
		EngineHost.RunUntil(() => false, 60);
		Assert.Single(server.Requests);
		Assert.Equal(30, Global.userData.diamond);
	}
	#endregion

	#region VIP
	[Fact]
	public void VipPanelShowsTheVipGoodsAndClosesWhenATradeSucceeds()
	{
		LoadCatalogue();
		// The VIP goods trade succeeds with a balance of 700, which is 1000 - 300.
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":0,\"diamond\":700}}");
		GameObject root = Prefab("VIP/UI_VIP", typeof(UIVIP));
		UIVIP vip = root.GetComponent<UIVIP>();
		// The VIP panel fades through its own popUp field, so the test wires that field to the
		// FadePopup it builds.
		Set(vip, "popUp", FadePopup(root));
		Set(vip, "timeLeft", AddText(root, "TimeLeft"));
		Set(vip, "price", AddText(root, "Price"));
		Set(vip, "loading", Node("Loading", root));
		Global.userData.diamond = 1000;
		bool closed = false;

		// The callback given to Show is what runs when the panel closes, and the test records it
		// to see the close.
		CoroutineProxy.Start(UIVIP.Show(() => closed = true));
		Assert.True(EngineHost.RunUntil(() => Shown<UIVIP>() != null));
		UIVIP shown = Shown<UIVIP>();
		// The price is filled in from vip_30's 300 once the catalogue is read; the loading node is
		// hidden at the same time.
		Assert.True(EngineHost.RunUntil(() => shown.transform.FindChild("Price").GetComponent<Text>().text == "300"));
		Assert.False(shown.transform.FindChild("Loading").gameObject.activeSelf);

		// what the trade confirmation's buy button does for the VIP goods
		TradeController.VerifyTradeGoods("vip_30");
		Assert.True(EngineHost.RunUntil(() => closed));
		// The exchange is sent with the VIP goods' pid, and the close callback proves that the
		// panel shut after it.
		Assert.Equal("vip_30", server.Requests.Single(r => r.Cgi == "paycenter/exchange/").Form["pid"]);
	}
	#endregion

	// The shop popup as the build's Shop/UI_Shop prefab holds it, and its row prefab.
	// The shop, with a row that shows its original price, its send texts and its sparkle.
	static void ShopRowPrefabs()
	{
		// Builds the plain shop first and then replaces the row prefab at the same path with a
		// richer row.
		ShopPrefabs();
		// Part returns an existing child component from the Assets tree, here the row built by
		// ShopPrefabs.
		UIShopListItem row = Part<UIShopListItem>(assets, "UI_ShopListItem");
		// Gives the original-price node the Text that the rows write to.
		row.original.gameObject.AddComponent<Text>();
		AddText(row.send, "New");
		AddText(row.send, "Old");
		Part<ShopPropEffect>(row.icon, "Effect");
		// Registering again at the same path replaces the plain row prefab that ShopPrefabs
		// registered.
		GameTestHost.Prefab("Shop/UI_ShopListItem", row.gameObject);
	}

	internal static void ShopPrefabs()
	{
		// A bare row prefab is enough for tests that only count rows.
		Prefab("Shop/UI_ShopListItem", typeof(UIShopListItem));
		GameObject root = Prefab("Shop/UI_Shop", typeof(Popup), typeof(UIShop));
		FadePopup(root);
		UIShop shop = root.GetComponent<UIShop>();
		Node("Panel", root);
		shop.titles = Node("Titles", root, typeof(UIShopTitles)).GetComponent<UIShopTitles>();
		// The titles component holds one GameObject per goods kind, each with a child Text, and
		// they are set by reflection on their field names.
		foreach (string title in new[] { "money", "spin", "food", "wanted", "diamond", "fish" })
			Set(shop.titles, title, AddText(Node(title, shop.titles.gameObject), "Text").transform.parent.gameObject);
		// List(root) adds the virtual list that the shop fills with rows.
		List(root);
		shop.tabGroup = Node("Tabs", root, typeof(TabGroup)).GetComponent<TabGroup>();
		// Four tab buttons; their indexes 0 to 3 map in these tests to money, energy, goods and
		// diamonds.
		shop.tabGroup.buttons = Enumerable.Range(0, 4).Select(i => Node("Tab" + i, shop.tabGroup.gameObject, typeof(Button)).GetComponent<Button>()).ToArray();
		shop.loading = Node("Loading", root);
		shop.itemDesc = Node("ItemDesc", root).transform;
		// The temporary panel is the invite area used by the Tencent diamond tab, with three
		// description lines.
		UIShopTemporary temporary = Node("Temporary", root, typeof(UIShopTemporary)).GetComponent<UIShopTemporary>();
		Set(temporary, "btnInvite", Node("Invite", temporary.gameObject, typeof(Image)).GetComponent<Image>());
		Set(temporary, "icon", Node("Icon", temporary.gameObject, typeof(Image)).GetComponent<Image>());
		temporary.descTexts = Enumerable.Range(0, 3).Select(i => AddText(temporary.gameObject, "Desc" + i)).ToArray();
		Set(shop, "tTemp", temporary);
	}

	#region Opening the shop
	/// <summary>
	/// Case 250: the energy pack (tili_1 at 200) is affordable, so the shop opens on tab 1, which
	/// has one row. Case 30: it is not, so the shop opens on the diamond tab 3, which has two rows.
	/// </summary>
	[Theory]
	[InlineData(250, 1, 1)]
	[InlineData(30, 3, 2)]
	public void TheShopOpensOnTheEnergyTabWhenDiamondsBuyItElseOnTheDiamondTab(int diamonds, int tab, int rows)
	{
		LoadCatalogue();
		ShopPrefabs();
		server.Reply("report/unity", "{\"_d\":{\"ret\":0}}");
		Global.userData.diamond = diamonds;
		// Listen collects the argument of every WindowChange event raised during the test.
		var windows = Listen("WindowChange");

		UIShop.Show();
		Assert.True(EngineHost.RunUntil(() => UIShop.active && Sent("report/unity")));
		// Extra frames let the shop finish choosing its tab and filling its list before the
		// checks.
		EngineHost.RunUntil(() => false, 15);

		LoopbackServer.Request report = server.Requests.Single(r => r.Cgi == "report/unity");
		Assert.Equal("openPay", report.Form["type"]);
		// The report's _Tab is one-based, so tab 1 is reported as "2" and tab 3 as "4".
		Assert.Equal((tab + 1).ToString(), report.Form["_Tab"]);
		UIShop shown = Shown<UIShop>();
		Assert.Equal(tab, shown.tabGroup.selectedIndex);
		Assert.Equal(rows, shown.GetComponentInChildren<VirtualList>().itemCount);
		Assert.False(shown.loading.activeSelf);
		// The window change names the shop's instantiated copy, which Unity names
		// "UI_Shop(Clone)".
		Assert.Equal("UI_Shop(Clone)", ((BackInfo)Assert.Single(windows)).name);
	}

	[Fact]
	public void ATabButtonListsThatTabsGoods()
	{
		LoadCatalogue();
		ShopPrefabs();
		Global.userData.diamond = 30;
		// Opening on tab 0 lists the two money packs.
		UIShop.Show(0);
		Assert.True(EngineHost.RunUntil(() => UIShop.active));
		UIShop shown = Shown<UIShop>();
		VirtualList list = shown.GetComponentInChildren<VirtualList>();
		Assert.True(EngineHost.RunUntil(() => list.itemCount == 2));
		// One more frame lets the first tab settle before a tab button is pressed.
		EngineHost.Step();

		// Tab 2 lists the two diamond goods, and tab 1 lists the one energy pack.
		shown.tabGroup.buttons[2].onClick.Invoke();
		EngineHost.RunUntil(() => false, 5);
		Assert.Equal(2, shown.tabGroup.selectedIndex);
		Assert.Equal(2, list.itemCount);
		shown.tabGroup.buttons[1].onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => list.itemCount == 1));
	}

	[Fact]
	public void TheTencentShopLeavesItsSpinnerOnceTheCatalogueIsBack()
	{
		// No AndroidNative answers the product query here, so the shop has only the server's list
		// to wait for.
		Global.platform = Platform.Tencent;
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[{\"type\":\"android\"}]}}");
		server.Reply("paycenter/list/", Catalogue);
		PaymentData.Init();
		ShopPrefabs();

		UIShop.Show(0);
		UIShop shown = null;
		// The check passes once the shop exists and its spinner is down, which shows that no
		// Google price list is needed on this platform.
		Assert.True(EngineHost.RunUntil(() => (shown = Shown<UIShop>()) != null && !shown.loading.activeSelf));
		Assert.Equal(2, shown.GetComponentInChildren<VirtualList>().itemCount);
	}

	[Fact]
	public void ACataloguePackageWithAnEmptyGoodsListStillLoadsTheShop()
	{
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[{\"type\":\"android\"}]}}");
		// pack_1 is added with an empty buyItem list, and the "item" tab must still count it along
		// with speaker_5 and vip_30, giving 3.
		server.Reply("paycenter/list/", Catalogue.Replace("\"item\":[", "\"item\":[{\"pid\":\"pack_1\",\"buyType\":6,\"price\":\"60\",\"buyItem\":[]},"));
		PaymentData.Init();

		Assert.True(EngineHost.RunUntil(() => PaymentData.GetItemList("item").Count == 3));
	}

	[Fact]
	public void TheTencentShopsDiamondTabFillsTheInvitePanelInTheTencentBuildsTexts()
	{
		Global.platform = Platform.Tencent;
		// Assigning the current language to itself, followed by Initialize, reloads the texts for
		// the platform set just above.
		Language.CurrentLanguage = Language.CurrentLanguage; // the texts loaded again, as a Tencent build loads them
		Language.Initialize();
		try
		{
			ShopPrefabs();
			// Tab 3 is the diamond tab, which on this platform fills the invite panel's three
			// lines.
			UIShop.Show(3);
			UIShopTemporary panel = null;
			Assert.True(EngineHost.RunUntil(() => (panel = Shown<UIShop>()?.GetComponentInChildren<UIShopTemporary>()) != null));

			Text[] lines = panel.descTexts;
			// The expected lines are the Tencent build's own texts, checked for the first line
			// exactly and for the other two by their opening words.
			Assert.Equal("发送邀请立即获得30个钻石", lines[0].text);
			Assert.StartsWith("每天最多可领取120个钻石(今天已领0次)", lines[1].text);
			Assert.StartsWith("QQ和微信好友加入游戏", lines[2].text);
		}
		finally
		{
			// The platform and language go back to their defaults, so the texts loaded here do not
			// leak into later tests.
			Global.platform = Platform.Oasis;
			Language.CurrentLanguage = "English";
			Language.Initialize();
		}
	}

	[Fact]
	public void TheShopDoesNotOpenWhileTheWheelTurns()
	{
		ShopPrefabs();
		// While the wheel turns, Show does nothing: no shop opens and no request or report is
		// sent.
		Wheel.playing = true;
		try
		{
			UIShop.Show(2);
			EngineHost.RunUntil(() => false, 10);
		}
		finally { Wheel.playing = false; }
		Assert.False(UIShop.active);
		Assert.Empty(server.Requests);
	}
	[Fact]
	public void ADiamondRowOnScreenSparklesAndItsBuyButtonOrdersThePackFromTheStore()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		// The rows built here have the sparkle effect and the send texts that the diamond tab
		// writes to.
		ShopRowPrefabs();
		Global.userData.diamond = 30;

		UIShop.Show(3);
		// Tab 3 is the diamond tab, with its two packs.
		Assert.True(EngineHost.RunUntil(() => UIShop.active));
		UIShop shown = Shown<UIShop>();
		((RectTransform)shown.transform).sizeDelta = new Vector2(400f, 600f);
		// The shop is given an on-screen size just above, so that the virtual list builds both
		// rows.
		Assert.True(EngineHost.RunUntil(() => shown.GetComponentsInChildren<UIShopListItem>().Length == 2));
		EngineHost.Step();
		UIShopListItem first = shown.GetComponentsInChildren<UIShopListItem>()[0];
		Assert.Equal("$0.99", first.price.text);
		// A row on screen turns on its ShopPropEffect star particle.
		Assert.True(first.GetComponentInChildren<ShopPropEffect>().starParticle.activeSelf);

		// Pressing a diamond row's buy button orders that pack with the source "store".
		first.OnBtnCLick();
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		LoopbackServer.Request order = server.Requests.Single(r => r.Cgi == "androidPay/order/");
		Assert.Equal("diamond_100", order.Form["pid"]);
		Assert.Equal("store", order.Form["src"]);
	}

	[Fact]
	public void ADiamondPackBoughtFromTheShopWithTheServersPricesEndsUnpaid()
	{
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[{\"type\":\"android\"}]}}");
		server.Reply("paycenter/list/", Catalogue);
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		// Clearing AndroidNative's static products means that no local prices exist, so the rows
		// fall back to the server's prices.
		Set(typeof(AndroidNative), "products", null); // a fresh process: no product list from Google yet
		new GameObject("Native").AddComponent<AndroidNative>();
		ShopRowPrefabs();
		Global.userData.diamond = 30;
		// Init runs after the prefabs and the native object exist, so the shop opens on a
		// catalogue that has no product prices.
		PaymentData.Init();

		UIShop.Show(3);
		Assert.True(EngineHost.RunUntil(() => UIShop.active));
		UIShop shown = Shown<UIShop>();
		((RectTransform)shown.transform).sizeDelta = new Vector2(400f, 600f);
		Assert.True(EngineHost.RunUntil(() => shown.GetComponentsInChildren<UIShopListItem>().Length == 2));
		UIShopListItem first = shown.GetComponentsInChildren<UIShopListItem>()[0];
		// Without local prices the row shows the server's plain "0.99" rather than "$0.99", yet
		// the spinner still goes down.
		Assert.Equal("0.99", first.price.text);
		Assert.False(shown.loading.activeSelf);

		first.OnBtnCLick();
		// The spinner goes up as soon as the buy button is pressed.
		Assert.True(PayController.loadingActive);
		Assert.True(EngineHost.RunUntil(() => !PayController.loadingActive));

		Assert.Equal("diamond_100", server.Requests.Single(r => r.Cgi == "androidPay/order/").Form["pid"]);
		// 30 more frames confirm that no delivery follows, so the diamonds stay at 30.
		EngineHost.RunUntil(() => false, 30);
		Assert.False(Sent("androidPay/delivery/"));
		Assert.Equal(30, Global.userData.diamond);
	}
	#endregion

	#region Delivery of a purchase
	// What the billing SDK reports for a finished Google purchase (a test's own call: the stand-in never reports one).
	// A test that plays it renames its Native object first, so that the stand-in's cancel, sent to "Native", misses it.
	void GoogleReports(string sku)
	{
		// The JSON carries "{}" as originalJson and "sig" as signature, which the delivery request
		// must forward as receipt and signature.
		Shown<AndroidNative>().OnTransactionComplete("{\"sku\":\"" + sku + "\",\"originalJson\":\"{}\",\"signature\":\"sig\"}");
	}

	[Fact]
	public void ADeliveredPurchaseCreditsTheDiscountedDiamondsAndCountsForTheDailyTask()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		server.Reply("androidPay/delivery/", "{\"_d\":{\"ret\":0}}");
		Global.userData.diamond = 30;
		Shown<AndroidNative>().name = "Paying";
		// Collects each DailyTaskRecord event that the delivery raises.
		var records = Listen("DailyTaskRecord");
		// diamond_500 carries dis 1.2, so the delivery credits 500 × 1.2 = 600 diamonds.
		PayController.Pay(PaymentData.GetItemList("diamond")[1], ReportType.Shop);
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 10);

		// The report goes to the object that was renamed above; Shown finds it by its component,
		// not by its name.
		GoogleReports("diamond_500");
		Assert.True(EngineHost.RunUntil(() => Global.userData.diamond != 30));

		LoopbackServer.Request delivery = server.Requests.Single(r => r.Cgi == "androidPay/delivery/");
		Assert.Equal("{}", delivery.Form["receipt"]);
		Assert.Equal("sig", delivery.Form["signature"]);
		// The balance after delivery is 30 + 600 = 630.
		Assert.Equal(30 + 600, Global.userData.diamond);
		// A paid purchase records the "had_pay" daily task once.
		Assert.Equal("had_pay", ((Hashtable)Assert.Single(records))["id"]);
		Assert.False(PayController.loadingActive);
	}

	[Fact]
	public void DeliveryRepliesWithoutAnAnswerFailThePurchaseAfterFiveTries()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		// A delivery reply with no ret counts as unanswered, so the game retries it.
		server.Reply("androidPay/delivery/", "{\"_d\":{}}");
		Global.userData.diamond = 30;
		Shown<AndroidNative>().name = "Paying";
		PayController.Pay(PaymentData.GetItemList("diamond")[0], ReportType.Shop);
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 10);

		// Texts sets the text of the pay-failure key, so the tip can be matched below.
		Texts("UI.shop.payFail", "Payment failed");
		GoogleReports("diamond_100");
		// Up to 400 frames allow for all five delivery attempts and their delays.
		Assert.True(EngineHost.RunUntil(() => !PayController.loadingActive, 400));

		// Exactly five delivery attempts are made before the payment is given up.
		Assert.Equal(5, server.Requests.Count(r => r.Cgi == "androidPay/delivery/"));
		Assert.Equal(30, Global.userData.diamond);
		Assert.Contains(Language.GetText("UI.shop.payFail"), ShownTips());
	}

	[Fact]
	public void ACancelledPurchaseLeavesNoPackOrTradeForALaterRestoredPurchase()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		server.Reply("androidPay/delivery/", "{\"_d\":{\"ret\":0,\"diamond\":130}}");
		Global.userData.diamond = 30;
		// Playing status is set because the quick payment's follow-up trade depends on the game
		// being in play.
		Global.gameStatus = GameStatus.Playing;
		// A quick payment for diamond_500 that is meant to go on to the speaker trade once it is
		// delivered.
		PayController.Pay(PaymentData.GetItemList("diamond")[1], ReportType.Quick, "speaker_5");
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 10);
		// The cancel has to drop both the pending pack and the speaker trade tied to it.
		Shown<AndroidNative>().OnTransactionCanceled("{}");

		// A later report for a different pack, delivered with a server balance of 130, must not
		// revive the cancelled speaker trade.
		GoogleReports("diamond_100");
		Assert.True(EngineHost.RunUntil(() => Global.userData.diamond != 30));
		EngineHost.RunUntil(() => false, 30);

		// The balance is the server's 130, and no exchange is sent for the speakers.
		Assert.Equal(130, Global.userData.diamond);
		Assert.False(Sent("paycenter/exchange/"));
	}

	#endregion

	#region First pay
	[Fact]
	public void TheFirstPayOfferShowsItsPackAndBuysItWithTheOffersSource()
	{
		LoadCatalogue();
		server.Reply("report/unity", "{\"_d\":{\"ret\":0}}");
		// The order is refused, so the test checks only what was sent; the payment still has to
		// finish and lower the spinner.
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":-1}}");
		GameObject root = Prefab("FirstPay/UI_FirstPay", typeof(Popup), typeof(UIFirstPay));
		FadePopup(root);
		UIFirstPay offer = root.GetComponent<UIFirstPay>();
		foreach (string field in new[] { "buttonPrice", "moneyNum", "tiliNum", "itemNum", "detail" }) Set(offer, field, AddText(root, field));
		Set(offer, "itemImg", Node("Item", root, typeof(Image)).GetComponent<Image>());
		// Three empty sprite slots, one for each of the offer's item names.
		Set(offer, "itemSp", new Sprite[3]);
		Set(offer, "itemName", Enumerable.Range(0, 3).Select(i => AddText(root, "Name" + i)).ToArray());
		// Six time texts, as the offer's countdown expects.
		Set(offer, "timeUnit", Enumerable.Range(0, 6).Select(i => AddText(root, "Time" + i)).ToArray());
		offer.updatePayIcon = Node("PayIcon", root, typeof(Image), typeof(UpdatePayIcon)).GetComponent<UpdatePayIcon>();
		offer.updatePayIcon.currentIcon = offer.updatePayIcon.GetComponent<Image>();
		offer.loading = Node("Loading", root);
		// The island and the building levels are set so that the first-pay model decides the offer
		// should show, which needShow confirms.
		Global.islandData.islandId = 2;
		Global.islandData.buildings = new[] { 5, 5, 5, 5 };
		FirstPayModel.canShow = true;
		Assert.True(UIFirstPay.model.needShow);

		// The static source is set before Show, and both the open report's subType and the order's
		// src carry it.
		UIFirstPay.source = "firstPay_click";
		Assert.True(Run(UIFirstPay.Show(Utils.Hash("hasOpen", true))));
		UIFirstPay shown = Shown<UIFirstPay>();
		// The button shows first_pay's local price "$1.99", and the money line shows its 50,000.
		Assert.True(EngineHost.RunUntil(() => shown.transform.FindChild("buttonPrice").GetComponent<Text>().text == "$1.99"));
		Assert.Equal(Utils.FormatNum(50000), shown.transform.FindChild("moneyNum").GetComponent<Text>().text);
		shown.BuyDelegate();
		Assert.True(EngineHost.RunUntil(() => !PayController.loadingActive));

		Assert.Equal("firstPay_click", server.Requests.Single(r => r.Cgi == "report/unity").Form["subType"]);
		LoopbackServer.Request order = server.Requests.Single(r => r.Cgi == "androidPay/order/");
		Assert.Equal("first_pay", order.Form["pid"]);
		Assert.Equal("firstPay_click", order.Form["src"]);
	}
	#endregion

	#region Quick payment
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void QuickPaymentOffersTheMoneyPackThatCoversTheShortfallAndTheNextOne(bool vipOnSale)
	{
		// For the false case the vip_30 entry is cut out of the catalogue, so the VIP price text
		// stays empty.
		LoadCatalogue(server, vipOnSale ? Catalogue : Catalogue.Replace(",{\"pid\":\"vip_30\",\"buyType\":5,\"price\":\"300\",\"buyItem\":{\"vip\":30}}", ""));
		server.Reply("report/unity", "{\"_d\":{\"ret\":0}}");
		GameObject root = Prefab("Shop/UI_QuickPayment", typeof(Popup), typeof(UIQuickPayment));
		FadePopup(root);
		UIQuickPayment quick = root.GetComponent<UIQuickPayment>();
		quick.mDiamondNum = AddText(root, "Diamonds");
		quick.diamondObj = Node("Diamond", root);
		quick.loading = Node("Loading", root);
		quick.vipHiddenObjs = new GameObject[0];
		quick.updatePayIcon = Node("PayIcon", root, typeof(Image), typeof(UpdatePayIcon)).GetComponent<UpdatePayIcon>();
		quick.updatePayIcon.currentIcon = quick.updatePayIcon.GetComponent<Image>();
		// Each UITextManager node is filled by the quick payment through its attr name.
		foreach (string attr in new[] { "num_1", "price_1", "DiscountNew_2", "price_2", "vip_price" })
			Node(attr, root, typeof(Text), typeof(UITextManager)).GetComponent<UITextManager>().attr = attr;
		Global.userData.money = 1000;
		// With 1000 money held and 9000 asked for, money_1's 10,000 is the first offer. money_2 is
		// shown as the next one, with quickDis applied: 50,000 × 1.2 = 60,000.
		ShortCutManager.quickPayMoeny = 9000;

		// Opening the money quick payment sends an openQuickPay report with the subType "build".
		ShortCutManager.Show(ShopType.Money);
		Assert.True(EngineHost.RunUntil(() => Sent("report/unity") && Shown<UIQuickPayment>() != null));
		Transform shown = Shown<UIQuickPayment>().transform;
		// The texts are filled only after the catalogue is read, so the test waits for price_1 to
		// show money_1's "100".
		Assert.True(EngineHost.RunUntil(() => shown.FindChild("price_1").GetComponent<Text>().text == "100"));

		Assert.Equal(Utils.FormatNum(10000), shown.FindChild("num_1").GetComponent<Text>().text);
		Assert.Equal(Utils.FormatNum(60000), shown.FindChild("DiscountNew_2").GetComponent<Text>().text);
		Assert.Equal("400", shown.FindChild("price_2").GetComponent<Text>().text);
		Assert.Equal(vipOnSale ? "300" : "", shown.FindChild("vip_price").GetComponent<Text>().text);
		LoopbackServer.Request report = server.Requests.Single(r => r.Cgi == "report/unity");
		Assert.Equal("openQuickPay", report.Form["type"]);
		Assert.Equal("build", report.Form["subType"]);
	}

	[Fact]
	public void QuickPaymentOffersTheDiscountedMoneyPackWhenTheSmallerOneFallsShort()
	{
		LoadCatalogue();
		Global.userData.money = 1000;

		// For 12,000 needed, money_1's 10,000 falls short, so the larger and discounted money_2 is
		// picked.
		Assert.Equal("money_2", PaymentData.GetItemByMoney4QuickPay(12000).pid);
	}
	#endregion

	#region Daily tasks
	/// <summary>
	/// Two tasks: steal, one of two done and worth 500 money; and attack, none of two done and
	/// worth 5 energy.
	/// </summary>
	const string Tasks = "{\"_d\":{\"ret\":0,\"data\":[{\"class\":0,\"id\":\"steal\",\"max\":2,\"done\":1,\"reward\":{\"money\":500}}," +
		"{\"class\":1,\"id\":\"attack\",\"max\":2,\"done\":0,\"reward\":{\"tili\":5}}]}}";

	/// <summary>
	/// A task row with the fields UIDailyTaskItem expects; a null parent makes it a root object,
	/// for tests that use a row on its own.
	/// </summary>
	static UIDailyTaskItem TaskItem(GameObject parent)
	{
		GameObject go = Node("TaskItem", parent, typeof(UIDailyTaskItem));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
		UIDailyTaskItem item = go.GetComponent<UIDailyTaskItem>();
		Set(item, "schedule", Node("Schedule", go).GetComponent<RectTransform>());
		Set(item, "icon", Node("Icon", go, typeof(Image)).GetComponent<Image>());
		foreach (string field in new[] { "desc", "proportion", "reward" }) Set(item, field, AddText(go, field));
		GameObject btn = Node("Button", go, typeof(Image));
		AddText(btn, "Label");
		Set(item, "btn", btn);
		Set(item, "done", Node("Done", go));
		go.SetActive(true);
		return item;
	}

	[Fact]
	public void TheDailyTaskPanelListsTheClaimableTasksFirst()
	{
		// Here steal is not started and attack is complete, so attack is the claimable task.
		server.Reply("task/list/", "{\"_d\":{\"ret\":0,\"data\":[{\"class\":0,\"id\":\"steal\",\"max\":2,\"done\":0,\"reward\":{\"money\":500}}," +
			"{\"class\":1,\"id\":\"attack\",\"max\":2,\"done\":2,\"reward\":{\"tili\":5}}]}}");
		GameObject root = Prefab("DailyTask/UI_DailyTask", typeof(Popup), typeof(UIDailyTask));
		UIDailyTask panel = root.GetComponent<UIDailyTask>();
		Set(panel, "popup", FadePopup(root));
		Set(panel, "loading", Node("Loading", root));
		Set(panel, "itemPrefab", TaskItem(assets).gameObject);
		// Nine empty sprite slots; the rows only need the array to hold an entry for each icon
		// index.
		Set(panel, "itemSprites", new Sprite[9]);
		Set(panel, "list", List(root));

		Assert.True(Run(UIDailyTask.Show()));
		UIDailyTask shown = Shown<UIDailyTask>();
		Assert.True(EngineHost.RunUntil(() => shown.GetComponentsInChildren<UIDailyTaskItem>().Length == 2));

		// The claimable attack row (2/2) comes before the unstarted steal row (0/2), although the
		// server listed steal first.
		Assert.Equal(new[] { "2/2", "0/2" }, shown.GetComponentsInChildren<UIDailyTaskItem>().Select(r => r.transform.FindChild("proportion").GetComponent<Text>().text));
		var updates = Listen("ActivitiesUpdate");
		shown.OnBtnCloseClick();
		// Closing the panel raises ActivitiesUpdate with notice true, because a claimable task
		// remains.
		Assert.True((bool)((Hashtable)Assert.Single(updates))["notice"]);
	}

	[Fact]
	public void ARecordedTaskBecomesClaimableAndItsClaimSendsTheReward()
	{
		server.Reply("task/list/", Tasks);
		server.Reply("task/reward/", "{\"_d\":{\"ret\":0,\"data\":{\"money\":1500}}}");
		Global.userData.money = 1000;
		DailyTaskModule.LoadDatas();
		// Waits for the load to finish and for both tasks to be held.
		Assert.True(EngineHost.RunUntil(() => !DailyTaskModule.isLoading && DailyTaskModule.datas.Count == 2));
		var updates = Listen("ActivitiesUpdate");

		// One more steal takes it from 1/2 to 2/2, which makes it claimable and raises a single
		// ActivitiesUpdate with notice true.
		EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "steal", "record", 1));
		DailyTaskData steal = DailyTaskModule.datas[0];
		Assert.True(steal.canClaim);
		Assert.True((bool)((Hashtable)Assert.Single(updates))["notice"]);
		// Once steal is claimable, sorting keeps it at the top.
		DailyTaskModule.Sort();
		Assert.Same(steal, DailyTaskModule.datas[0]);

		Texts("UI.DailyTask.claim", "Claim", "UI.DailyTask.btnGo", "Go");
		UIDailyTaskItem item = TaskItem(null);
		item.Init(steal);
		Assert.Equal("2/2", item.transform.FindChild("proportion").GetComponent<Text>().text);
		// The reward is shown as "X" followed by the money amount, 500.
		Assert.Equal("X500", item.transform.FindChild("reward").GetComponent<Text>().text);
		// A claimable row's button says "claim" rather than "go".
		Assert.Equal(Language.GetText("UI.DailyTask.claim"), item.transform.FindChild("Button/Label").GetComponent<Text>().text);
		item.OnBtnClick();
		// The claim sends the task id, and the money becomes the server's 1500, not a sum computed
		// by the game.
		Assert.True(EngineHost.RunUntil(() => steal.hasReward));

		Assert.Equal("steal", server.Requests.Single(r => r.Cgi == "task/reward/").Form["id"]);
		Assert.Equal(1500, Global.userData.money);
		// A claimed row shows its Done mark and hides its button.
		Assert.True(item.transform.FindChild("Done").gameObject.activeSelf);
		Assert.False(item.transform.FindChild("Button").gameObject.activeSelf);
	}

	[Fact]
	public void ARecordForAnUnfinishedTaskOnlyAddsProgress()
	{
		server.Reply("task/list/", Tasks);
		DailyTaskModule.LoadDatas();
		Assert.True(EngineHost.RunUntil(() => !DailyTaskModule.isLoading && DailyTaskModule.datas.Count == 2));
		var updates = Listen("ActivitiesUpdate");

		// Attack goes from 0/2 to 1/2, which is not claimable, and a record for an unknown id
		// changes nothing; neither raises an update.
		EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "attack", "record", 1));
		EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "unknown", "record", 1));

		Assert.Equal(1, DailyTaskModule.datas[1].cur);
		Assert.False(DailyTaskModule.datas[1].canClaim);
		Assert.Empty(updates);
	}
	#endregion

	#region Daily bonus
	// DailyBonus/UI_DailyBonus and its day row.
	static void DailyBonusPrefab()
	{
		// The day row is built under the inactive Assets root, so that it acts as a prefab for the
		// panel's list.
		GameObject item = Node("Item", assets, typeof(UIDailyBonusItem));
		UIDailyBonusItem day = item.GetComponent<UIDailyBonusItem>();
		day.icon = Node("Icon", item, typeof(Image)).GetComponent<Image>();
		day.dayIndex = AddText(item, "Day");
		day.num = AddText(item, "Num");
		day.numText = AddText(item, "NumText");
		day.hook = Node("Hook", item);
		day.claim = Node("Claim", item, typeof(Button)).GetComponent<Button>();
		Set(day, "bg", Node("Bg", item, typeof(Image)).GetComponent<Image>());
		GameObject root = Prefab("DailyBonus/UI_DailyBonus", typeof(Popup), typeof(UIDailyBonus));
		UIDailyBonus bonus = root.GetComponent<UIDailyBonus>();
		bonus.popup = FadePopup(root);
		bonus.itemPrefab = item;
		// Set by reflection on their field names, each a plain node.
		foreach (string field in new[] { "_connectFB", "_doubleTips", "effect", "loading" }) Set(bonus, field, Node(field, root));
		bonus.list = Node("List", root).transform;
		bonus.fbButton = Node("FB", root, typeof(Button)).GetComponent<Button>();
		bonus.weixinButton = Node("WeiXin", root, typeof(Button)).GetComponent<Button>();
		bonus.qqButton = Node("QQ", root, typeof(Button)).GetComponent<Button>();
		bonus.spine = Node("Spine", root, typeof(Spine.Unity.SkeletonGraphic)).GetComponent<Spine.Unity.SkeletonGraphic>();
		bonus.desc = Node("Desc", root);
		AddText(bonus.desc, "Text");
	}

	[Fact]
	public void TheDailyBonusShowsTheDaysAndTodaysClaimSendsTheReward()
	{
		// count 1 with isReward 0: day 0 is already claimed, day 1 is today and still claimable,
		// and day 2 lies ahead.
		server.Reply("dailybonus/get/", "{\"_d\":{\"ret\":0,\"data\":{\"count\":1,\"isReward\":0,\"rewardList\":[" +
			"{\"money\":{\"num\":1000,\"img\":\"money\"}},{\"fish\":{\"num\":2,\"img\":\"fish\"}},{\"tili\":{\"num\":5,\"img\":\"tili\"}}]}}}");
		// The reward path has no trailing slash, so the reply has to be queued under exactly this
		// CGI.
		server.Reply("dailybonus/reward", "{\"_d\":{\"ret\":0,\"fish\":7}}");
		DailyBonusPrefab();
		Texts("UI.shop.desc.fish", "Fish feed pets", "UI.shop.desc.heart", "Hearts fill energy");
		var windows = Listen("CloseWindow");

		Assert.True(Run(UIDailyBonus.Show()));
		Transform list = Shown<UIDailyBonus>().list;
		Assert.True(EngineHost.RunUntil(() => list.childCount == 3));
		UIDailyBonusItem today = list.GetChild(1).GetComponent<UIDailyBonusItem>();
		// Day 0 shows its hook, only day 1 shows a claim button, and day 2 shows none.
		Assert.True(list.GetChild(0).GetComponent<UIDailyBonusItem>().hook.activeSelf);
		Assert.True(today.claim.gameObject.activeSelf);
		Assert.False(list.GetChild(2).GetComponent<UIDailyBonusItem>().claim.gameObject.activeSelf);
		// Today's reward is fish, so its description is the fish text.
		today.ShowDesc();
		Assert.Equal(Language.GetText("UI.shop.desc.fish"), list.parent.FindChild("Desc/Text").GetComponent<Text>().text);

		today.claim.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => UIDailyBonus.model.rewarded));

		Assert.True(Sent("dailybonus/reward"));
		// The fish count is the server's 7.
		Assert.Equal(7, Global.userData.fishCount);
		// Claiming closes the window once.
		Assert.Single(windows);
		Assert.False(UIDailyBonus.model.canReward);
	}

	[Fact]
	public void TheDailyBonusInvitesThroughTencent()
	{
		// On this platform the panel invites through Tencent; TencentInvites collects those
		// invites.
		Global.platform = Platform.Tencent;
		DailyBonusPrefab();
		Assert.True(Run(UIDailyBonus.Show()));
		var invites = TencentInvites();

		Shown<UIDailyBonus>().InviteTencent();

		Assert.Single(invites);
	}
	#endregion

	#region Day rollover
	[Fact]
	public void EachNewDayMovesTheNextRolloverOnByOneDay()
	{
		// A login stamp of now gives init a known start for the rollover countdown.
		Global.userData.loginTimeStamp = NewDays.LocalTimeStamp;
		NewDays.init();
		long first = NewDays.UpdateRemainTime();

		EventCenter.Invoke("NewDays");
		EventCenter.Invoke("NewDays");

		// Two NewDays events move the next rollover on by 2 × 86400 seconds; the lower bound
		// allows up to 2 seconds of wall time passing between the two reads.
		Assert.InRange(NewDays.UpdateRemainTime() - first, 2 * 86400 - 2, 2 * 86400);
	}
	#endregion

	#region Activities
	[Fact]
	public void TheActivityListIsAskedUntilTheServerAnswersAndStartsEachActivitysData()
	{
		// The first answer is a refusal, so the load has to ask again.
		server.Reply("action/get/", "{\"_d\":{\"ret\":-1}}");
		server.Reply("task/list/", Tasks);
		bool done = false;
		// Then runs the callback after the load coroutine ends, and done marks that end.
		CoroutineProxy.Start(Then(ActivityModule.LoadDatas(), () => done = true));
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1));
		// The answer is replaced only after the first request has been seen, so the second request
		// gets the real list.
		server.Reply("action/get/", "{\"_d\":{\"ret\":0,\"ACT_LIST\":[{\"id\":\"dailyTask\",\"redStatus\":0},{\"id\":\"loginReward\",\"redStatus\":1}]," +
			"\"EXT_LIST\":[{\"id\":\"dungeon\",\"open\":3,\"flick\":1}]}}");
		Assert.True(EngineHost.RunUntil(() => done));
		// Loading the activities also starts the daily-task data, which is why the two tasks
		// arrive.
		Assert.True(EngineHost.RunUntil(() => DailyTaskModule.datas.Count == 2));

		Assert.Equal(2, server.Requests.Count(r => r.Cgi == "action/get/"));
		// redStatus 1 turns into a raised notice.
		Assert.True(ActivityModule.mInstance.actDatas["loginReward"].notice);
		// An ActivitiesUpdate sets both the notice and the done flag of the activity named by its
		// id.
		EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "dailyTask", "notice", true, "done", true));
		Assert.True(ActivityModule.mInstance.actDatas["dailyTask"].notice);
		Assert.True(ActivityModule.mInstance.actDatas["dailyTask"].isDone);
		Global.islandData.islandId = 3;
		// The dungeon opens on island 3 with flick 1, so reaching island 3 raises its notice.
		EventCenter.Invoke("NewIsland");
		Assert.True(ActivityModule.mInstance.extDatas["dungeon"].notice);
	}

	[Fact]
	public void ANewIslandFoundAfterALogoutBeforeTheActivitiesReloadGoesThrough()
	{
		server.Reply("action/get/", "{\"_d\":{\"ret\":0,\"ACT_LIST\":[{\"id\":\"loginReward\",\"redStatus\":1}]," +
			"\"EXT_LIST\":[{\"id\":\"dungeon\",\"open\":3,\"flick\":1},{\"id\":\"rank\",\"open\":3,\"flick\":1}]}}");
		bool done = false;
		CoroutineProxy.Start(Then(ActivityModule.LoadDatas(), () => done = true));
		Assert.True(EngineHost.RunUntil(() => done));
		// Logout clears the activity data before any reload.
		EventCenter.Invoke("Logout");
		Global.islandData.islandId = 3;

		// NewIsland after the logout must not throw, and the data stays unloaded.
		EventCenter.Invoke("NewIsland");
		Assert.False(ActivityModule.isDataBack);
	}

	/// <summary>
	/// The child nodes each activity button reads: time and content texts, an icon under a button,
	/// a red point and a background.
	/// </summary>
	static GameObject ActButtonNodes(GameObject go)
	{
		AddText(go, "time");
		AddText(go, "content");
		Node("Icon", Node("Button", go, typeof(Button)), typeof(Image));
		Node("redPoint", go);
		Node("bg", go);
		return go;
	}

	[Fact]
	public void TheActivityBarHasAButtonPerActivityWhoseRedDotFollowsTheUpdates()
	{
		// Two activities, one of which carries the discount "20", and one extension.
		server.Reply("action/get/", "{\"_d\":{\"ret\":0,\"ACT_LIST\":[{\"id\":\"vip\",\"redStatus\":0},{\"id\":\"loginReward\",\"redStatus\":1,\"dis\":\"20\"}]," +
			"\"EXT_LIST\":[{\"id\":\"dungeon\",\"open\":3}]}}");
		GameObject root = Prefab("ActCenter/ActivityCenter", typeof(Canvas), typeof(ActivityCenter));
		ActivityCenter center = root.GetComponent<ActivityCenter>();
		center.container = Node("Container", root).transform;
		Set(center, "actList", Node("ActList", root).transform);
		Set(center, "extList", Node("ExtList", root).transform);
		Set(center, "canvas", root.GetComponent<Canvas>());
		Set(center, "particle", Node("Particle", root));
		GameObject spread = ActButtonNodes(Node("Spread", center.container.gameObject, typeof(ActiveSpread)));
		GameObject spreadList = Node("List", spread);
		Node("Content", spreadList);
		// The spread's list is a RectTransform field, set by reflection.
		Set(spread.GetComponent<ActiveSpread>(), "actList", spreadList.GetComponent<RectTransform>());
		Set(center, "spread", spread.GetComponent<ActiveSpread>());
		// The activity asset cache the bar loads its icons from.
		Prefab("ActCenter/ActivityAssets", typeof(ObjectCache));
		ActButtonNodes(Prefab("ActCenter/ActButton"));

		// Initialize builds the bar, and InitData fetches the list and adds a button for each
		// entry.
		Assert.True(Run(ActivityCenter.Initialize()));
		Assert.True(Run(ActivityCenter.InitData()));
		EngineHost.Step();
		Transform actList = ActivityCenter.mInstance.transform.FindChild("ActList");

		// Each button keeps its ActData in the non-public _data field of ActBtnBase, read by
		// reflection to find the login-reward button.
		Transform login = actList.Cast<Transform>().Single(t => ((ActData)typeof(ActBtnBase).GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t.GetComponent<ActButton>())).id == "loginReward");
		Assert.Equal(2, actList.childCount);
		Assert.Equal(1, ActivityCenter.mInstance.transform.FindChild("ExtList").childCount);
		Assert.True(login.FindChild("redPoint").gameObject.activeSelf);
		// The dis value "20" is shown as "+20%".
		Assert.Equal("+20%", login.FindChild("content").GetComponent<Text>().text);
		EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "loginReward", "notice", false));
		// A done update removes that activity's button, which leaves one; the notice update turns
		// off the login reward's red point.
		EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "vip", "done", true));
		EngineHost.RunUntil(() => false, 3);

		Assert.False(login.FindChild("redPoint").gameObject.activeSelf);
		Assert.Equal(1, actList.childCount);
	}
	#endregion

	#region Online lottery
	[Fact]
	public void TheOnlineLotteryDrawsTheServersRewardAndHandsItOverOnClose()
	{
		// Four rewards keyed "1" to "4", with one draw left.
		server.Reply("action/detail/", "{\"_d\":{\"ret\":0,\"data\":{\"rewardArr\":{\"1\":\"money,5000\",\"2\":\"tili,10\",\"3\":\"fish,2\",\"4\":\"heart,1\"}," +
			"\"pic\":{},\"userData\":{\"leftCount\":1,\"needTili\":0,\"todayEnd\":0}}}}");
		// The draw lands on index 3, which is "fish,2"; 7 is the fish count the server reports
		// afterwards.
		server.Reply("action/reward/", "{\"_d\":{\"ret\":0,\"rewardIndex\":3,\"todayEnd\":1,\"fish\":7}}");
		// The online panel and its parts come from the Assets tree, with four slot nodes under its
		// box.
		UIOnline online = Part<UIOnline>(assets, "UI_Online", typeof(Popup));
		FadePopup(online.gameObject);
		GameObject box = Node("box", Node("Container", online));
		for (int i = 0; i < 4; i++) Node("Slot" + i, box);
		foreach (string field in new[] { "lottery", "shine" }) online.transform.FindChild(field).gameObject.AddComponent<Image>();
		UIOnlineItem item = Part<UIOnlineItem>(assets, "Item", typeof(Image));
		Node("icon", item, typeof(Image));
		Set(online, "itemPrefab", item.gameObject);
		// The built panel is registered as the prefab at its asset path.
		GameTestHost.Prefab("Online/UI_Online", online.gameObject);
		UIOnlineReward reward = Part<UIOnlineReward>(assets, "UI_OnlineReward", typeof(Popup));
		FadePopup(reward.gameObject);
		GameObject spine = reward.transform.FindChild("spine").gameObject;
		// The reward popup's spine controller needs its graphic, which is added here.
		spine.GetComponent<PropSpineController>().spine = spine.AddComponent<Spine.Unity.SkeletonGraphic>();
		GameTestHost.Prefab("Online/UI_OnlineReward", reward.gameObject);
		Texts("UI.Online.bonusDesc", "You won {0}", "UI.shop.name.fish", "{0} fish");
		// Starting at 5 fish shows whether the server's 7 is applied, and when.
		Global.userData.fishCount = 5;
		var records = Listen("DailyTaskRecord");

		Assert.True(Run(UIOnline.Show()));
		UIOnline shown = Shown<UIOnline>();
		Assert.True(EngineHost.RunUntil(() => shown.GetComponentsInChildren<UIOnlineItem>().Length == 4));
		shown.transform.FindChild("lottery").GetComponent<Button>().onClick.Invoke();
		// The lottery button draws, and the reward popup follows once the reply is in.
		Assert.True(EngineHost.RunUntil(() => Shown<UIOnlineReward>() != null && Shown<UIOnlineReward>().active));

		// The draw sends the activity id "olTime" and records the "act_oltime" daily task.
		Assert.Equal("olTime", server.Requests.Single(r => r.Cgi == "action/reward/").Form["id"]);
		Assert.Equal("act_oltime", ((Hashtable)Assert.Single(records))["id"]);
		// The description fills "{0} fish" with 2 and then "You won {0}" with that, which gives
		// "You won 2 fish".
		Assert.Equal("You won 2 fish", Shown<UIOnlineReward>().transform.FindChild("desc").GetComponent<Text>().text);
		Assert.Equal(0, OnlineData.leftCount);
		Shown<UIOnlineReward>().Hide();
		// The fish count stays at 5 while the reward popup is open and becomes 7 only once the
		// popup is hidden.
		Assert.Equal(7, Global.userData.fishCount);
	}
	#endregion

	#region Notice board
	[Fact]
	public void TheNoticeBoardShowsTheLatestChangeLogWithItsPictureOnceADay()
	{
		MainCamera();
		// The picture is fetched from the CDN URL joined with "img/changeLog/" and the entry's img
		// name, so the loopback server serves it.
		Global.CdnUrl = server.BaseUrl;
		server.Reply("changeLog/get", "{\"_d\":{\"ret\":0,\"changeLog\":[{\"title\":\"v1.2\",\"img\":\"v12.png\",\"desc\":\"New pets\\nNew islands\"}]}}");
		// A 64-pixel-wide PNG, so that the loaded sprite's width proves the picture came through.
		server.Reply("img/changeLog/v12.png", new Texture2D(64, 32).EncodeToPNG());
		UINoticeBoard board = Part<UINoticeBoard>(assets, "UI_NoticeBoard", typeof(Popup));
		Set(board, "popup", FadePopup(board.gameObject));
		GameTestHost.Prefab("NoticeBoard/UI_NoticeBoard", board.gameObject);
		GameTestHost.Prefab("NoticeBoard/UI_NoticeBoardItem", Part<UINoticeBoardItem>(assets, "UI_NoticeBoardItem", typeof(Text)).gameObject);

		Assert.True(Run(UINoticeBoard.RequestData()));
		UINoticeBoard shown = Shown<UINoticeBoard>();
		Assert.True(EngineHost.RunUntil(() => shown.GetComponent<Popup>().visible));

		Assert.Equal("v1.2", shown.transform.FindChild("title").GetComponent<Text>().text);
		// The entry's desc is split at its line break into one item per line.
		Assert.Equal(new[] { "New pets", "New islands" }, shown.GetComponentsInChildren<UINoticeBoardItem>().Select(i => i.transform.FindChild("content").GetComponent<Text>().text));
		Assert.Equal(64, shown.transform.FindChild("_image").GetComponent<Image>().sprite.texture.width);
		shown.Close();
		Assert.True(Run(UINoticeBoard.RequestData()));
		// The second RequestData, after the board is closed, does not fetch the change log again.
		Assert.Single(server.Requests, r => r.Cgi == "changeLog/get");
	}

	[Fact]
	public void ANoticeWithoutAPictureStillShowsItsTitleAndText()
	{
		MainCamera();
		// An empty img name means no picture is fetched, and the title and text still show.
		server.Reply("changeLog/get", "{\"_d\":{\"ret\":0,\"changeLog\":[{\"title\":\"v1.2\",\"img\":\"\",\"desc\":\"New pets\"}]}}");
		UINoticeBoard board = Part<UINoticeBoard>(assets, "UI_NoticeBoard", typeof(Popup));
		Set(board, "popup", FadePopup(board.gameObject));
		GameTestHost.Prefab("NoticeBoard/UI_NoticeBoard", board.gameObject);
		GameTestHost.Prefab("NoticeBoard/UI_NoticeBoardItem", Part<UINoticeBoardItem>(assets, "UI_NoticeBoardItem", typeof(Text)).gameObject);

		Assert.True(Run(UINoticeBoard.RequestData()));
		UINoticeBoard shown = Shown<UINoticeBoard>();

		Assert.Equal("v1.2", shown.transform.FindChild("title").GetComponent<Text>().text);
		Assert.Equal("New pets", shown.GetComponentInChildren<UINoticeBoardItem>().transform.FindChild("content").GetComponent<Text>().text);
		shown.Close();
	}
	#endregion

	#region Puzzle
	// The puzzle's server: one piece of nine (no. 2) owned, its picture's bundle on the CDN, and the sprites it holds.
	PuzzleData PuzzleServer()
	{
		MainCamera();
		// pic holds a count for each of the nine pieces, and only index 1 (piece no. 2) is owned.
		server.Reply("pic/List/", "{\"_d\":{\"ret\":0,\"data\":{\"reward\":{\"tili\":[1,5],\"money\":[100,500],\"fish\":[1,2]}," +
			"\"pic\":[0,1,0,0,0,0,0,0,0],\"isComplete\":false,\"picSource\":\"puzzle_a\",\"collectMoney\":1000000}}}");
		Global.AssetBundleBaseUrl = server.BaseUrl;
		// The picture's bundle is served at the asset-bundle path plus the platform folder plus
		// picSource; one byte is enough for the request to succeed.
		server.Reply(Config.AssetBundlePath + "/" + Utils.GetPlatformFolder() + "/puzzle_a", new byte[1]);
		PuzzleAssets pieces = Prefab("Puzzle/PuzzleAssets", typeof(PuzzleAssets)).GetComponent<PuzzleAssets>();
		pieces.spColor = new Sprite[9];
		pieces.spNoColor = new Sprite[9];
		// The static data is what UIPuzzle reads; Dispose sets it back to null.
		return UIPuzzle.mPuzzleData = new PuzzleData();
	}

	[Fact]
	public void APuzzlePieceDropsAfterASpinAndItsPopupShowsTheCount()
	{
		PuzzleData data = PuzzleServer();
		server.Reply("pic/check/", "{\"_d\":{\"ret\":0,\"data\":[{\"2\":1}]}}");
		UIPuzzlePieceGet get = Part<UIPuzzlePieceGet>(assets, "UI_PuzzlePieceGet", typeof(Popup));
		get.popUp = FadePopup(get.gameObject);
		GameTestHost.Prefab("PuzzleGet/UI_PuzzlePieceGet", get.gameObject);

		Assert.True(Run(data.Request()));
		// The list request's form has "pic" set to "1".
		Assert.Equal("1", server.Requests.Single(r => r.Cgi == "pic/List/").Form["pic"]);
		Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0, 0 }, data.totalPuzzleList);
		// propName is what the data picked from the reward list.
		Assert.Equal("fish", data.propName);
		// A spin checks for a piece drop with the "play" check type.
		EventCenter.Invoke("SpinTheWheel");
		// The reply {"2":1} gives one more of piece 2, so its count at index 1 becomes 1 + 1 = 2
		// and the popup shows "X 1".
		Assert.True(EngineHost.RunUntil(() => UIPuzzlePieceGet.visible));

		Assert.Equal("play", server.Requests.Single(r => r.Cgi == "pic/check/").Form["_checkType"]);
		Assert.Equal(2, data.totalPuzzleList[1]);
		Assert.Equal("X 1", UIPuzzlePieceGet.mInstance.pieceCount.text);
	}

	[Fact]
	public void ThePuzzleBoardListsThePiecesAndAnOwnedPieceIsPlacedInItsFrame()
	{
		PuzzleData data = PuzzleServer();
		UIPuzzleItem item = Part<UIPuzzleItem>(assets, "UI_PuzzleItem", typeof(Button));
		GameTestHost.Prefab("Puzzle/UI_PuzzleItem", item.gameObject);
		GameObject root = Node("UI_Puzzle", assets);
		root.SetActive(false);
		UIPuzzle board = root.AddComponent<UIPuzzle>();
		board.popUp = FadePopup(root);
		board.useAniImg = Node("UseAni", Node("UseHolder", root), typeof(Image)).GetComponent<Image>();
		board.bottomList = Node("List", Node("Viewport", Node("Scroll", root, typeof(ScrollRect))));
		board.box = Node("box", root);
		Node("Use", Node("Buttons", board.box), typeof(Image), typeof(Button));
		board.boxBtnSp = new Sprite[2];
		board.frameContainer = Node("Frame", root);
		// Nine frame slots, each with an Empty and a Placed image, as UIPuzzle fills them.
		for (int i = 0; i < 9; i++) { GameObject slot = Node("Slot" + i, board.frameContainer); Node("Empty", slot, typeof(Image)); Node("Placed", slot, typeof(Image)); }
		Fill(board);
		// The root is activated only after every field is wired, so the component wakes with all
		// its parts set.
		root.SetActive(true);
		GameTestHost.Prefab("Puzzle/UI_Puzzle", root);

		Assert.True(Run(UIPuzzle.Show()));
		UIPuzzle shown = UIPuzzle.mInstance;
		Assert.Equal(9, shown.bottomList.transform.childCount);
		// Each bottom item shows its piece count, "x0" for piece 1 and "x1" for piece 2.
		Assert.Equal(new[] { "x0", "x1" }, shown.PuzzleList.Take(2).Select(p => p.GetComponent<UIPuzzleItem>().codeNumText.text));

		shown.PuzzleList[1].GetComponent<UIPuzzleItem>().ShowBox();
		Assert.True(shown.box.activeSelf);
		// Using the owned piece places it in frame slot 1: Placed is shown, Empty is hidden, and
		// its count drops to "x0".
		shown.UsePuzzle();
		Transform frame = shown.frameContainer.transform.GetChild(1);
		Assert.True(EngineHost.RunUntil(() => frame.GetChild(1).gameObject.activeSelf && !frame.GetChild(0).gameObject.activeSelf));
		Assert.Equal("x0", shown.PuzzleList[1].GetComponent<UIPuzzleItem>().codeNumText.text);
		// The key joins picSource, uid and piece index, which for uid 1001 is "puzzle_a10011".
		Assert.Equal("True", PlayerPrefs.GetString("puzzle_a" + Global.userData.uid + "1"));
	}

	[Fact]
	public void WithNoFriendToSendAPieceToTheTencentInviteGoesToQQOrWeChat()
	{
		Global.platform = Platform.Tencent;
		// An empty friend list hides the send list and leaves only the invite.
		server.Reply("userfriend/common/", "{\"_d\":{\"ret\":0,\"friend\":[]}}");
		GameTestHost.Prefab("Puzzle/UI_PuzzleSendItem", Part<UIPuzzleSendItem>(assets, "UI_PuzzleSendItem").gameObject);
		UIPuzzleSend send = Part<UIPuzzleSend>(assets, "UI_PuzzleSendList");
		send.popUp = FadePopup(send.gameObject);
		GameTestHost.Prefab("Puzzle/UI_PuzzleSendList", send.gameObject);

		UIPuzzleSend.Show();
		// Waits until the popup exists with its send list hidden, which is how it looks when there
		// are no friends.
		Assert.True(EngineHost.RunUntil(() => UIPuzzleSend.mInstance != null && !UIPuzzleSend.mInstance.sendList.activeSelf));
		var invites = TencentInvites();

		UIPuzzleSend.mInstance.InviteTencent();

		Assert.Single(invites);
	}

	[Fact]
	public void ClearingTheSearchForATencentFriendListsEveryFriendAgain()
	{
		Global.platform = Platform.Tencent;
		CommonAssets();
		// Three friends, so that a search narrows the list to one and clearing it brings back all
		// three.
		server.Reply("userfriend/common/", "{\"_d\":{\"ret\":0,\"friend\":[{\"uid\":\"2002\",\"name\":\"Ann\",\"siteuid\":\"qq2\"},"
			+ "{\"uid\":\"3003\",\"name\":\"Bob\",\"siteuid\":\"qq3\"},{\"uid\":\"4004\",\"name\":\"Cid\",\"siteuid\":\"qq4\"}]}}");
		UIPuzzleSendItem row = Part<UIPuzzleSendItem>(assets, "UI_PuzzleSendItem");
		// The rows write the VIP name into this text.
		row.transform.FindChild("vipName").gameObject.AddComponent<Text>();
		GameTestHost.Prefab("Puzzle/UI_PuzzleSendItem", row.gameObject);
		UIPuzzleSend send = Part<UIPuzzleSend>(assets, "UI_PuzzleSendList");
		send.popUp = FadePopup(send.gameObject);
		GameTestHost.Prefab("Puzzle/UI_PuzzleSendList", send.gameObject);
		UIPuzzleSend.Show();
		Assert.True(EngineHost.RunUntil(() => UIPuzzleSend.mInstance != null && UIPuzzleSend.mInstance.list.itemCount == 3));
		UIPuzzleSend shown = UIPuzzleSend.mInstance;
		shown.GetComponentInChildren<InputField>().text = "bob";
		// The search is matched case-insensitively here, since "bob" finds one row.
		shown.OnSearchTextChange("bob");
		Assert.Equal(1, shown.list.itemCount);

		// Clearing the search rebuilds the full list.
		shown.OnBtnSearchCleanClick();

		Assert.True(EngineHost.RunUntil(() => shown.list.GetComponentsInChildren<UIPuzzleSendItem>().Length == 3));
		// The names are sorted before comparing, because the row order is not checked.
		Assert.Equal(new[] { "Ann", "Bob", "Cid" }, shown.list.GetComponentsInChildren<UIPuzzleSendItem>().Select(i => i.fbname).OrderBy(n => n));
	}
	#endregion

	#region Push reward
	[Fact]
	public void APushedRewardIsClaimedAndTheLoginTasksGoOnOnceItIsApplied()
	{
		// The reward reply sets the money to 1000.
		server.Reply("reward/action/", "{\"_d\":{\"ret\":0,\"money\":1000}}");
		Global.userData.money = 1000;
		GameObject root = Prefab("QuickBuy/UI_PushReward", typeof(Popup), typeof(UIPushReward));
		FadePopup(root);
		AddText(Node("Background", Node("Container", root)), "Text");
		// the scene's reward-effect host, as the main scene holds it
		Global.uiEffectCamera = new GameObject("UI Effect Camera", typeof(Camera)).GetComponent<Camera>();
		// The gain effect needs the UI effect camera and runs one frame before the reward is
		// shown.
		Node("GainEffect", null, typeof(GainEffectModel)).SetActive(true);
		EngineHost.Step();
		bool done = false;

		// Show's coroutine ends only after the reward has been claimed and applied, so done marks
		// the point where login tasks can go on.
		CoroutineProxy.Start(Then(UIPushReward.Show(JsonMapper.ToObject("{\"money\":500}")), () => done = true));
		Assert.True(EngineHost.RunUntil(() => Popup.popupActive));
		Shown<UIPushReward>().GetRewardBtn();

		// Up to 100 frames for the effect and the reply.
		Assert.True(EngineHost.RunUntil(() => done, 100));
		Assert.True(Sent("reward/action/"));
		// No popup is active once the reward is applied.
		Assert.False(Popup.popupActive);
	}
	#endregion

	#region Gift code
	GameObject GiftCodePanel()
	{
		GameObject root = Prefab("Settings/BonusExchangePanel", typeof(Popup), typeof(BonusExchangePanel));
		BonusExchangePanel panel = root.GetComponent<BonusExchangePanel>();
		panel.popup = FadePopup(root);
		panel.inputField = Node("Input", root, typeof(InputField)).GetComponent<InputField>();
		panel.exchangButton = Node("Exchange", root, typeof(Button)).GetComponent<Button>();
		panel.fanPageButton = Node("FanPage", root, typeof(Button)).GetComponent<Button>();
		panel.closeButton = Node("Close", root, typeof(Button)).GetComponent<Button>();
		// Show opens the panel, and the tests then use its shown copy.
		Assert.True(Run(BonusExchangePanel.Show()));
		return Shown<BonusExchangePanel>().gameObject;
	}

	[Fact]
	public void AGiftCodeIsExchangedForItsRewardAndThePanelCloses()
	{
		server.Reply("code/reward/", "{\"_d\":{\"ret\":0,\"rewardDesc\":\"5 diamonds\",\"diamond\":35}}");
		Global.userData.diamond = 30;
		BonusExchangePanel panel = GiftCodePanel().GetComponent<BonusExchangePanel>();

		panel.inputField.text = "GIFT2016";
		panel.exchangButton.onClick.Invoke();
		// The button is disabled while the request is in flight and enabled again after the reply;
		// the wait below relies on that.
		Assert.False(panel.exchangButton.interactable);
		Assert.True(EngineHost.RunUntil(() => panel.exchangButton.interactable));

		Assert.Equal("GIFT2016", server.Requests.Single(r => r.Cgi == "code/reward/").Form["code"]);
		// The reward description from the reply is shown as a tip, and the diamonds become the
		// server's 35.
		Assert.Contains("5 diamonds", ShownTips());
		Assert.Equal(35, Global.userData.diamond);
		Assert.True(EngineHost.RunUntil(() => !panel.popup.visible));
	}

	/// <summary>
	/// Each refusal code has its own text: 1 already exchanged, -1 invalid, -2 wrong time, -4 fully
	/// claimed.
	/// </summary>
	[Theory]
	[InlineData(1, "BonusExchange.exchanged")]
	[InlineData(-1, "BonusExchange.invalidCode")]
	[InlineData(-2, "BonusExchange.errorTime")]
	[InlineData(-4, "BonusExchange.exchangedFull")]
	public void ARefusedGiftCodeSaysWhyAndKeepsThePanelOpen(int ret, string text)
	{
		server.Reply("code/reward/", "{\"_d\":{\"ret\":" + ret + "}}");
		Texts(text, "Refused: " + text);
		BonusExchangePanel panel = GiftCodePanel().GetComponent<BonusExchangePanel>();

		panel.inputField.text = "USED";
		panel.exchangButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => panel.exchangButton.interactable));

		Assert.Contains(Language.GetText(text), ShownTips());
		// A refused code is cleared from the input, and the panel stays open for another try.
		Assert.Equal(string.Empty, panel.inputField.text);
		Assert.True(panel.popup.visible);
	}

	[Fact]
	public void AnEmptyGiftCodeIsNotSent()
	{
		BonusExchangePanel panel = GiftCodePanel().GetComponent<BonusExchangePanel>();
		// With the input left empty, pressing exchange must send nothing.
		panel.exchangButton.onClick.Invoke();
		EngineHost.RunUntil(() => false, 5);
		Assert.Empty(server.Requests);
	}
	#endregion

	#region Cash king
	[Fact]
	public void TheCashKingPanelShowsTheKingsNameAndMoneyAndHidesOnSelect()
	{
		GameObject go = Node("CashKing", null);
		CashKingPanel panel = go.AddComponent<CashKingPanel>();
		panel.canvasGroup = go.AddComponent<CanvasGroup>();
		FadePopup(Node("Popup", go));
		panel.headContainer = Node("HeadContainer", go).transform;
		panel.head = Node("Head", panel.headContainer.gameObject, typeof(Image)).GetComponent<Image>();
		panel.border = Node("Border", go, typeof(Image)).GetComponent<Image>();
		panel.crown = Node("Crown", go, typeof(Image)).GetComponent<Image>();
		panel.nick = AddText(go, "Nick");
		panel.money = AddText(go, "Money");
		go.SetActive(true);
		// The panel hides itself as soon as it is activated, so it starts out hidden.
		Assert.False(go.activeSelf);
		// The king's name and money are what the panel shows.
		Global.wheelData.cashKing = new BasicInfo { name = "Ann", money = 1234567 };

		// OnSteal comes before Show in the order the panel is driven.
		panel.OnSteal();
		panel.Show();
		EngineHost.Step();

		Assert.True(go.activeSelf);
		Assert.Equal("Ann", panel.nick.text);
		// The money is shown in the game's number format.
		Assert.Equal(Utils.FormatNum(1234567), panel.money.text);
		Assert.True(go.GetComponentInChildren<Popup>().visible);
		panel.OnSelect();
		// Selecting hides the panel again.
		Assert.True(EngineHost.RunUntil(() => !go.activeSelf));
	}
	#endregion
}
