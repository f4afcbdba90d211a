/*
 * A feedback popup that loads its prefab on first use, lists earlier messages and replies from the
 * server, and posts new messages. Show creates the single instance, and ShowInternal then
 * registers it with the window events, opens the popup and calls UpdateList to fill the scroll
 * view. Input that matches a command in the nested Commond class runs locally and is not sent.
 * Items come from two object pools indexed by message type: 0 for the player's own text and 1 for
 * replies. InitNotice and UpdateList share the stored Feedback.ID to decide whether the reply
 * notice shows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class FeedbackPanel : MonoBehaviour {

	/// <summary>
	/// Number of entries requested from the server. A shorter answer means the whole history fits,
	/// and that is when the welcome line is added.
	/// </summary>
	private const int maxCount = 30;

	private static FeedbackPanel mInstance;
	/// <summary>
	/// Kept so OnDestroy can unload the asset that Show loaded.
	/// </summary>
	private static GameAssetRequest request;

	[HideInInspector]
	public Popup popup;

	public ScrollRect scrollRect;

	public InputField inputField;

	public CanvasGroup inputCanvasGroup;

	public Button submitButton;
	public Button closeButton;

	public GameObject loading;
	public GameObject[] itemPrefabs;

	/// <summary>
	/// There is one pool per message type, so a type value is used directly as the index and must
	/// be 0 or 1.
	/// </summary>
	private ObjectPool[] itemPools;
	private List<FeedbackListItem> items = new List<FeedbackListItem>();

	private string lastSubmitText;

	/// <summary>
	/// Set while a submit is in flight, so OnSubmit ignores further presses until the response is
	/// handled.
	/// </summary>
	private bool requesting;

	void Awake() {
		submitButton.onClick.AddListener(OnSubmit);
		closeButton.onClick.AddListener(HideInternal);

		popup.independent = true;

		// Two pools match the two message types, so itemPrefabs needs at least two entries in type
		// order.
		itemPools = new ObjectPool[2];

		for (int i = 0; i < itemPools.Length; i++)
			itemPools[i] = new ObjectPool(itemPrefabs[i], 20, true);
	}

	void Start() {
		GameObject go = UnityEngine.Object.Instantiate(Global.assets.loadingPrefab) as GameObject;

		go.transform.SetParent(loading.transform, false);
	}

	void OnDestroy() {
		for (int i = 0; i < itemPools.Length; i++)
			itemPools[i].Destroy();

		request.Unload();
	}

	/// <summary>
	/// Loads and instantiates the prefab only on the first call, and later calls reuse mInstance.
	/// Global.locked stays true only while the prefab loads.
	/// </summary>
	public static IEnumerator Show() {
		if (mInstance == null) {
			Global.locked = true;
			request = GameAssets.LoadAsync<GameObject>("Settings/FeedbackPanel");
			yield return request;

			GameObject prefab = request.asset as GameObject;
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			mInstance = go.GetComponent<FeedbackPanel>();

			Global.locked = false;
		}

		yield return mInstance.ShowInternal();
	}

	/// <summary>
	/// Registers HideInternal as the close callback for the window events and tells SettingsPanel a
	/// child opened. It then waits for popup.Show before fetching the list.
	/// </summary>
	IEnumerator ShowInternal() {
		BackInfo info = new BackInfo(name);
		info.close = HideInternal;
		EventCenter.Invoke("WindowChange", info);

		SettingsPanel.OnChildShow(false);

		yield return popup.Show(false);

		yield return UpdateList();
	}

	/// <summary>
	/// Reverses ShowInternal: it announces the close, returns the list items to their pools and
	/// runs the hide on CoroutineProxy instead of on this component.
	/// </summary>
	void HideInternal() {
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);

		ClearList();

		SettingsPanel.OnChildHide(false);

		CoroutineProxy.Start(popup.Hide(false));
	}

	void OnSubmit() {
		string text = inputField.text;

		if (string.IsNullOrEmpty(text) || requesting)
			return;

		// Uppercasing makes the commands case-insensitive, so "@fps" matches "@FPS". A recognised
		// command clears the input and is never sent.
		if (Commond.ExcuteCommond(text.ToUpper())) {
			inputField.text = string.Empty;
			return;
		}

		StartCoroutine(Submit(text));
		// Remembered so that a failed submit can put the text back into the field.
		lastSubmitText = text;
		inputField.text = string.Empty;
	}

	IEnumerator Submit(string text) {
		requesting = true;

		WWWForm form = new WWWForm();
		form.AddField("content", text);

		HTTPOperation op = HTTP.Submit("feedback/submit/", form);
		yield return op;

		// If the popup closed during the request, the result is dropped, but the flag is still
		// cleared so later submits work.
		if (!popup.visible) {
			requesting = false;
			yield break;
		}

		JsonData json = op.GetJsonData();

		// int.MinValue as the default makes a missing "ret" count as a failure, just like any
		// nonzero value.
		if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0) {
			if (popup.gameObject.activeInHierarchy)
				NetUtils.BadNetwork();
			// Restores the sent text so the player can retry.
			inputField.text = lastSubmitText;
		} else {
			// On success the player's message (type 0) is appended and scrolled into view. Half a
			// second later a local success reply (type 1) follows it.
			AddItem(text, 0, true);
			yield return ResetToBottom();

			yield return new WaitForSeconds(0.5f);

			AddItem(Language.GetText("Feedback.feedSuccess"), 1, true);
			yield return ResetToBottom();
		}

		requesting = false;
	}

	/// <summary>
	/// Requests up to maxCount entries and rebuilds the list from them. A loading indicator is
	/// shown and input is blocked until the reply arrives. If the popup has closed by then, the
	/// method stops without touching the list.
	/// </summary>
	IEnumerator UpdateList() {
		WWWForm form = new WWWForm();
		form.AddField("limit", maxCount);

		HTTPOperation op = HTTP.Submit("feedback/get/", form);

		loading.gameObject.SetActive(true);

		inputCanvasGroup.blocksRaycasts = false;

		yield return op;

		if (!popup.visible)
			yield break;

		loading.gameObject.SetActive(false);
		inputCanvasGroup.blocksRaycasts = true;

		JsonData json;
		json = op.GetJsonData();

		if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0) {
			if (popup.gameObject.activeInHierarchy)
				NetUtils.BadNetwork();
			yield break;
		}

		json = json["data"];

		int count = json.Count;
		// ClearList runs only after a successful reply, so a failed fetch keeps whatever is
		// already shown.
		ClearList();
		// Each entry is inserted at the top, so the server's first entry ends up at the bottom:
		// data [a, b, c] reads c, b, a. One frame is waited per item so the layout can grow before
		// scrolling to the bottom (0).
		for (int i = 0; i < count; i++) {
			JsonData itemJson = json[i];
			AddItem(JsonUtils.GetString(itemJson, "content", string.Empty), JsonUtils.GetInt(itemJson, "type", 0), false);
			yield return 0;

			scrollRect.verticalNormalizedPosition = 0;
		}
	
		// Fewer than maxCount entries means nothing older was left out, so the welcome line goes
		// at the very top.
		if (count < maxCount) {
			AddItem(Language.GetText("Feedback.welcome"), 1, false);

			yield return 0;
			scrollRect.verticalNormalizedPosition = 0;
		}

		// If the bottom entry (json[0]) is a reply, its id is stored as seen. InitNotice compares
		// against this id, so the notice stays off until a different reply arrives.
		if (json.Count > 0) {
			JsonData first = json[0];

			if (JsonUtils.GetInt(first, "type", 0) == 1) {
				int newFeedbackId = JsonUtils.GetInt(first, "id", 0);

				if (UserPrefs.GetInt("Feedback.ID", 0) != newFeedbackId)
					UserPrefs.SetInt("Feedback.ID", newFeedbackId);
			}
		}

		SettingsPanel.feedbackNoticeVisible = false;
	}

	/// <summary>
	/// Waits a frame for the layout, then moves the scroll position to 0 in up to ten equal steps,
	/// one per frame. For example, from 0.5 each step subtracts 0.05; Mathf.Max stops it at 0, and
	/// the loop ends as soon as 0 is reached.
	/// </summary>
	IEnumerator ResetToBottom() {
		yield return 0;

		if (scrollRect.verticalNormalizedPosition != 0) {
			int frameCount = 10;
			float detal = scrollRect.verticalNormalizedPosition / frameCount;
			for (int i = 0; i < frameCount; i++) {
				scrollRect.verticalNormalizedPosition = Mathf.Max(scrollRect.verticalNormalizedPosition - detal, 0.0f);
				if (scrollRect.verticalNormalizedPosition <= 0)
					yield break;
				yield return 0;
			}
		}
	}

	/// <summary>
	/// Type picks the pool. When addToBottom is false the item is inserted first both in items and
	/// in the hierarchy, so the two orders stay in step.
	/// </summary>
	void AddItem(string message, int type, bool addToBottom) {
		GameObject go = itemPools[type].Retrive();
		go.transform.SetParent(scrollRect.content, false);

		FeedbackListItem item = go.GetComponent<FeedbackListItem>();
		item.feedbackType = type;
		item.message = Utils.ConvertText(message);

		if (addToBottom)
			items.Add(item);
		else {
			items.Insert(0, item);
			go.transform.SetAsFirstSibling();
		}
	}

	void ClearList() {
		// The null check covers a call made before Awake has created the pools.
		if (itemPools != null) {
			for (int i = 0; i < itemPools.Length; i++)
				itemPools[i].Recycle();
		}

		items.Clear();
	}

	/// <summary>
	/// Asks only for the first entry and shows the settings notice when that entry is a reply whose
	/// id differs from the stored Feedback.ID. The notice is hidden first, so any failure leaves it
	/// hidden.
	/// </summary>
	public static IEnumerator InitNotice() {
		SettingsPanel.feedbackNoticeVisible = false;

		WWWForm form = new WWWForm();
		form.AddField("limit", 1);

		HTTPOperation op = HTTP.Submit("feedback/get/", form);

		yield return op;

		JsonData json;
		json = op.GetJsonData();

		if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
			json = JsonUtils.GetJson(json, "data");
			if (json != null && json.Count > 0 && JsonUtils.GetInt(json[0], "type", 0) == 1) {
				int id = JsonUtils.GetInt(json[0], "id", 0);
				SettingsPanel.feedbackNoticeVisible = UserPrefs.GetInt("Feedback.ID", 0) != id;
			}
		}
	}

	/// <summary>
	/// Debug commands typed into the feedback field. Each flag is cached with -1 meaning unread and
	/// is persisted in PlayerPrefs. Initialize recreates the overlays whose flags are set and keeps
	/// them across scene loads.
	/// </summary>
	public class Commond {

		public static string FPS = "@FPS";
		public static string Language = "@LANG";
		public static string Logger = "@LOG";


		public static string Chat = "@CHAT";

		private static GameObject FPSGo;
		private static GameObject LanguageGo;
		private static GameObject LoggerGo;

		private static int mShowFPS = -1;
		private static int mShowLanguage = -1;
		private static int mShowLogger = -1;

		public static void Initialize() {

			if (showFPS && FPSGo == null) {
				FPSGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/FPSDisplay")) as GameObject;
				GameObject.DontDestroyOnLoad(FPSGo);
			}

			if (showLanguage && LanguageGo == null) {
				LanguageGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/LanguageSelector")) as GameObject;
				GameObject.DontDestroyOnLoad(LanguageGo);
			}

			if (showLogger && LoggerGo == null) {
				LoggerGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/Logger")) as GameObject;
				GameObject.DontDestroyOnLoad(LoggerGo);
			}
		}

		public static bool ExcuteCommond(string commondText) {
			if (commondText == FPS) {
				OnFPS();
				return true;
			} else if (commondText == Language) {
				OnLanguage();
				return true;
			} else if (commondText == Logger) {
				OnLogger();
				return true;
			} else if (commondText.StartsWith(Chat)) {
				ThrowTestMsg(commondText);
				return true;
			} else
				return false;
		}

		/// <summary>
		/// 聊天窗口抛数据
		/// </summary>
		private static void ThrowTestMsg(string commondText) {
			// "@CHAT 5" becomes "5", giving a count of 5. Text that is not a whole number ends the
			// command silently, and a count of 0 or less sends nothing.
			commondText = commondText.Replace(Chat, string.Empty);
			commondText = commondText.Trim();

			Int32 count;

			try {
				count = Convert.ToInt32(commondText);
			} catch (Exception) {
				return;
			}

			// The messages are produced on a background thread, so the caller returns at once.
			System.Threading.Thread thread = new System.Threading.Thread(ThrowMsgThread);
			thread.IsBackground = true;
			thread.Start(count);
		}

		/// <summary>
		/// 循环创建模拟数据
		/// </summary>
		private static void ThrowMsgThread(object args) { 
			int count = (int)args;
			YIM.TextMessage textsMsg;
			// Each message is a group chat message whose text is "test_0", "test_1" and so on,
			// wrapped by ProcessMsg.
			for (int i = 0; i < count; i++) {
				textsMsg = new YIM.TextMessage();
				textsMsg.ChatType = YIM.ChatType.Group;
				textsMsg.Content = ProcessMsg(string.Format("test_{0}", i));
				MyChatMgr.instance.OnRecvMessage(textsMsg);
			}
		}

		/// <summary>
		/// 处理一下 消息结构的成员。需要同步修改处理
		/// </summary>
		private static string ProcessMsg(string msg) {
			// Builds the JSON body with fixed placeholder sender fields and the test text under
			// msg.
			JsonData json = new JsonData();
			json["nick"] = "testNick";
			json["headUrl"] = "head0";
			json["vip"] = false;
			json["star"] = 0;
			json["msg"] = msg;

			return json.ToJson();
		}

		public static void OnFPS() {
			// Unlike @LANG and @LOG, @FPS toggles: the overlay is created when turned on and
			// destroyed when turned off.
			showFPS = !showFPS;

			if (showFPS && FPSGo == null) {
				FPSGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/FPSDisplay")) as GameObject;
				GameObject.DontDestroyOnLoad(FPSGo);
			} else if (!showFPS && FPSGo != null)
				GameObject.Destroy(FPSGo);
			
		}

		public static bool showFPS {
			get {
				if (mShowFPS == -1)
					mShowFPS = PlayerPrefs.GetInt("Debug.FPS", 0);
				return mShowFPS != 0;
			}
			set {
				if (showFPS == value)
					return;
				mShowFPS = value ? 1 : 0;
				PlayerPrefs.SetInt("Debug.FPS", mShowFPS);
				PlayerPrefs.Save();
			}
		}

		public static void OnLanguage() {
			// @LANG only turns the selector on; no command here turns it off.
			showLanguage = true;
			if (LanguageGo == null) {
				LanguageGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/LanguageSelector")) as GameObject;
				GameObject.DontDestroyOnLoad(LanguageGo);
			}
		}

		public static bool showLanguage {
			get {
				if (mShowLanguage == -1)
					mShowLanguage = PlayerPrefs.GetInt("Debug.LanguageSelector", 0);
				return mShowLanguage != 0;
			}
			set {
				if (showLanguage == value)
					return;
				mShowLanguage = value ? 1 : 0;
				PlayerPrefs.SetInt("Debug.LanguageSelector", mShowLanguage);
				PlayerPrefs.Save();
			}
		}

		public static void OnLogger() {
			showLogger = true;

			if (LoggerGo == null) {
				LoggerGo = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Common/Logger")) as GameObject;
				GameObject.DontDestroyOnLoad(LoggerGo);
			}
		}

		public static bool showLogger {
			get {
				if (mShowLogger == -1)
					mShowLogger = PlayerPrefs.GetInt("Debug.Logger", 0);
				return mShowLogger != 0;
			}
			set {
				if (showLogger == value)
					return;
				mShowLogger = value ? 1 : 0;
				PlayerPrefs.SetInt("Debug.Logger", mShowLogger);
				PlayerPrefs.Save();

				// Turning the logger on saves the flag and then quits the application. The saved
				// flag lets Initialize create the logger later.
				if (showLogger)
					Application.Quit();
			}
		}
	}
}
