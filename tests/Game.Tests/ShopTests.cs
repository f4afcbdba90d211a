using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The shop's jobs: goods bought with diamonds are exchanged with the server, too few diamonds offer a diamond pack,
// and a real-money purchase answers unpaid (the billing stand-in never reports a purchase).
[Collection("Engine")]
public class ShopTests : IDisposable
{
	const string Catalogue = "{\"_d\":{\"ret\":0,\"list\":{" +
		"\"diamond\":[{\"pid\":\"diamond_100\",\"buyType\":2,\"buyNum\":100,\"price\":\"$0.99\"}," +
		"{\"pid\":\"diamond_500\",\"buyType\":2,\"buyNum\":500,\"price\":\"$4.99\",\"quickDis\":1.1}]," +
		"\"item\":[{\"pid\":\"speaker_5\",\"buyType\":5,\"price\":\"250\",\"buyItem\":{\"speaker\":5}}," +
		"{\"pid\":\"vip_30\",\"buyType\":5,\"price\":\"300\",\"buyItem\":{\"vip\":30}}]," +
		"\"other\":[]}}}";

	readonly LoopbackServer server = new LoopbackServer();

	public ShopTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		PlayerPrefs.SetString("User.Language", "English");
		GameObject go = new GameObject("GameController");
		go.SetActive(false);
		GameController controller = go.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		Global.CgiBaseUrl = server.BaseUrl;
		Global.userData.uid = 1001;
		Global.platform = Platform.Oasis;

		// What StartScene does: the top-tip pool on the global canvas, from the build's prefabs.
		GameObject canvas = new GameObject("GlobalCanvas", typeof(RectTransform));
		EngineHost.RegisterAsset("Prefabs/Common/GlobalCanvas", canvas);
		Prefab("TopTip/TopTip", root =>
		{
			TopTip tip = root.AddComponent<TopTip>();
			tip.panel = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
			tip.panel.SetParent(root.transform, false);
			tip.mask = new GameObject("Mask", typeof(RectTransform));
			tip.mask.transform.SetParent(tip.panel, false);
			new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.SetParent(tip.mask.transform, false);
		});
		// a fresh start: no asset requests or queued toasts left in the game's statics by an earlier test
		((IDictionary)typeof(GameAssets).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		((Queue)typeof(TopTip).GetField("queue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		bool ready = false;
		CoroutineProxy.Start(Then(TopTip.Initialize(), () => ready = true));
		Assert.True(EngineHost.RunUntil(() => ready));
	}

	static IEnumerator Then(IEnumerator routine, Action done)
	{
		yield return routine;
		done();
	}

	public void Dispose()
	{
		EventCenter.Invoke("Logout");
		typeof(PayController).GetField("payChannel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new PayGoogle());
		PayController.loadingActive = false;
		Global.platform = Platform.Oasis;
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
		server.Dispose();
	}

	// The build's prefab at a GameAssets path: its asset bundle file, and what the host registers as the prefab.
	static void Prefab(string path, Action<GameObject> build)
	{
		string bundle = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "Android", ("assets/" + Path.GetDirectoryName(path)).ToLower());
		Directory.CreateDirectory(Path.GetDirectoryName(bundle));
		File.WriteAllBytes(bundle, new byte[] { 1 });
		GameObject root = new GameObject(Path.GetFileName(path), typeof(RectTransform));
		root.SetActive(false);
		build(root);
		EngineHost.RegisterAsset(path, root);
		root.SetActive(true);
	}

	static Text AddText(GameObject root, string name)
	{
		GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
		go.transform.SetParent(root.transform, false);
		return go.GetComponent<Text>();
	}

	static void SetField(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	static Popup AddPopup(GameObject root)
	{
		Popup popup = root.AddComponent<Popup>();
		popup.type = PopupType.Fade;
		return popup;
	}

	bool Sent(string cgi)
	{
		return server.Requests.Any(r => r.Cgi == cgi);
	}

	// What the game does after login (PaymentData.Init), with Google Play answering the product query.
	void LoadCatalogue()
	{
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[{\"type\":\"android\"}]}}");
		server.Reply("paycenter/list/", Catalogue);
		PaymentData.Init();
		Assert.True(EngineHost.RunUntil(() => PaymentData.GetItemList("item").Count > 0));
		AndroidNative native = new GameObject("Native").AddComponent<AndroidNative>();
		native.OnProductInfoBack("[{\"sku\":\"diamond_100\",\"price\":\"$0.99\"},{\"sku\":\"diamond_500\",\"price\":\"$4.99\"}]");
		Assert.True(EngineHost.RunUntil(() => PaymentData.IsDataBack()));
	}

	static ShopListItem Item(string json)
	{
		return new ShopListItem(JsonMapper.ToObject(json));
	}

	#region Goods bought with diamonds
	[Fact]
	public void GoodsBoughtWithEnoughDiamondsAreExchangedWithTheServer()
	{
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":0,\"diamond\":40}}");
		Global.userData.diamond = 100;
		bool traded = false;
		EventCenter.AddListener("TRADE_GOODS_SUCC", arg => traded = true);
		ShopListItem pack = Item("{\"pid\":\"fish_heart_1\",\"buyType\":6,\"price\":\"60\",\"buyItem\":{\"fish\":2,\"heart\":3}}");

		TradeController.TradeGoods(pack, null, ReportType.Shop, pack.buyType);
		Assert.True(EngineHost.RunUntil(() => traded));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("paycenter/exchange/", request.Cgi);
		Assert.Equal("fish_heart_1", request.Form["pid"]);
		Assert.Equal("1", request.Form["num"]);
		Assert.Equal(40, Global.userData.diamond);
	}

	[Fact]
	public void RefusedExchangeKeepsTheDiamonds()
	{
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":-1,\"diamond\":40}}");
		Global.userData.diamond = 100;
		bool traded = false;
		EventCenter.AddListener("TRADE_GOODS_SUCC", arg => traded = true);

		TradeController.VerifyTradeGoods("fish_heart_1", 2);
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !Global.loadingActive));
		EngineHost.RunUntil(() => false, 10);

		Assert.Equal("2", server.Requests[0].Form["num"]);
		Assert.False(traded);
		Assert.Equal(100, Global.userData.diamond);
	}

	[Fact]
	public void TooFewDiamondsOfferTheSmallestDiamondPackThatCoversTheShortfall()
	{
		LoadCatalogue();
		Prefab("Shop/UIPayVerify", root =>
		{
			UIPayVerify verify = root.AddComponent<UIPayVerify>();
			SetField(verify, "popUp", AddPopup(root));
			SetField(verify, "count", AddText(root, "Count"));
			SetField(verify, "price", AddText(root, "Price"));
		});
		Global.userData.diamond = 30;
		ShopListItem speaker = PaymentData.GetPropItem("speaker");

		TradeController.TradeGoods(speaker, null, ReportType.Shop, speaker.buyType);
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIPayVerify>() != null));
		EngineHost.Step();

		UIPayVerify shown = UnityEngine.Object.FindObjectOfType<UIPayVerify>();
		Assert.Equal("500", shown.transform.FindChild("Count").GetComponent<Text>().text);
		Assert.Equal("$4.99", shown.transform.FindChild("Price").GetComponent<Text>().text);
		Assert.False(Sent("paycenter/exchange/"));
	}
	#endregion

	#region Real-money purchases
	[Fact]
	public void GooglePurchaseAnswersUnpaidAndTheGoodsAreNotTraded()
	{
		LoadCatalogue();
		server.Reply("androidPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"GPA.1\"}}");
		PayController.Init();
		Global.userData.diamond = 30;
		ShopListItem pack = PaymentData.GetItemList("diamond")[1];

		PayController.Pay(pack, ReportType.Quick, "speaker_5");
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 300);

		LoopbackServer.Request order = server.Requests.Single(r => r.Cgi == "androidPay/order/");
		Assert.Equal("diamond_500", order.Form["pid"]);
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
		PayController.Init();
		Global.userData.diamond = 30;
		PayController.Pay(PaymentData.GetItemList("diamond")[0], ReportType.Shop);
		Assert.True(EngineHost.RunUntil(() => Sent("androidPay/order/")));
		EngineHost.RunUntil(() => false, 10);

		UnityEngine.Object.FindObjectOfType<AndroidNative>().OnTransactionComplete("{\"sku\":\"diamond_100\",\"originalJson\":\"\",\"signature\":\"\"}");
		Assert.True(EngineHost.RunUntil(() => Sent("report/info")));

		Assert.Equal("deliveryFail", server.Requests.Single(r => r.Cgi == "report/info").Form["type"]);
		Assert.False(PayController.loadingActive);
		Assert.False(Sent("androidPay/delivery/"));
		Assert.Equal(30, Global.userData.diamond);
	}

	[Fact]
	public void TencentPurchaseAnswersUnpaidWhenNobodyIsSignedIn()
	{
		server.Reply("tencentPay/order/", "{\"_d\":{\"ret\":0,\"orderId\":\"M1\"}}");
		Global.platform = Platform.Tencent;
		Global.tencentUserData = new TencentUserData();
		PayController.Init();
		Global.userData.diamond = 30;
		ShopListItem pack = Item("{\"pid\":\"diamond_100\",\"buyType\":2,\"buyNum\":100,\"price\":\"6\"}");

		PayController.Pay(pack, ReportType.Shop);
		Assert.True(PayController.loadingActive);
		Assert.True(EngineHost.RunUntil(() => !PayController.loadingActive));

		LoopbackServer.Request order = Assert.Single(server.Requests);
		Assert.Equal("tencentPay/order/", order.Cgi);
		Assert.Equal("diamond_100", order.Form["pid"]);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<TopTip>());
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
		server.Reply("paycenter/exchange/", "{\"_d\":{\"ret\":0,\"diamond\":700}}");
		Prefab("VIP/UI_VIP", root =>
		{
			UIVIP vip = root.AddComponent<UIVIP>();
			SetField(vip, "popUp", AddPopup(root));
			SetField(vip, "timeLeft", AddText(root, "TimeLeft"));
			SetField(vip, "price", AddText(root, "Price"));
			GameObject loading = new GameObject("Loading");
			loading.transform.SetParent(root.transform, false);
			SetField(vip, "loading", loading);
		});
		Global.userData.diamond = 1000;
		bool closed = false;

		CoroutineProxy.Start(UIVIP.Show(() => closed = true));
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIVIP>() != null));
		UIVIP shown = UnityEngine.Object.FindObjectOfType<UIVIP>();
		Assert.True(EngineHost.RunUntil(() => shown.transform.FindChild("Price").GetComponent<Text>().text == "300"));
		Assert.False(shown.transform.FindChild("Loading").gameObject.activeSelf);

		// what the trade confirmation's buy button does for the VIP goods
		TradeController.VerifyTradeGoods("vip_30");
		Assert.True(EngineHost.RunUntil(() => closed));
		Assert.Equal("vip_30", server.Requests.Single(r => r.Cgi == "paycenter/exchange/").Form["pid"]);
	}
	#endregion
}
