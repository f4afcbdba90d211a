/*
 * Notice board popup shown at most once per day per user. RequestData fetches the change log and
 * loads the panel prefab once through Initialize. It fills the title, the image and one text row
 * per description line through SetContent, and keeps retrying the image. It then waits until the
 * game is idle before showing the popup. Close records today as read, hides the popup, stops the
 * retry and schedules cleanup. The static request array holds the panel asset in slot 0 and the
 * row asset in slot 1.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UINoticeBoard : MonoBehaviour
{
	private static UINoticeBoard Instance;

	private static GameAssetRequest[] request;

	[SerializeField]
	private Image _image;

	private Sprite _sprite;

	private bool imageLoadSuccess;

	private Coroutine c_image;

	[SerializeField]
	private Text title;

	[SerializeField]
	private Transform ListRoot;

	[SerializeField]
	private GameObject loading;

	[SerializeField]
	private Popup popup;

	/// <summary>
	/// PlayerPrefs key prefix. The user's uid is appended, so each account keeps its own read date.
	/// </summary>
	private static string str_PlayerPrefab = "NoticeBoard_ReadDate";

	private void Start()
	{
		UnityEngine.Object.Instantiate<GameObject>(Global.assets.loadingPrefab).transform.SetParent(this.loading.transform, false);
	}

	private void OnDestroy()
	{
		if (this._sprite != null)
		{
			UnityEngine.Object.Destroy(this._sprite);
		}
		// Only filled slots are unloaded.
		for (int i = 0; i < UINoticeBoard.request.Length; i++)
		{
			if (UINoticeBoard.request[i] != null)
			{
				UINoticeBoard.request[i].Unload();
			}
		}
	}

	public static IEnumerator RequestData()
	{
		// In the editor the read check is skipped, so the board appears on every run. HardCode can
		// turn the board off entirely.
		if ((!Utils.IsUnityEditor() && UINoticeBoard.IsRead()) || !HardCode.ShowNoticeBoard())
		{
			yield break;
		}
		HTTPOperation operation = HTTP.Submit("changeLog/get", null);
		yield return operation;
		LitJson.JsonData json = operation.GetJsonData();
		// ret must be 0. A missing ret yields int.MinValue and takes the error branch.
		if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			LitJson.JsonData jsonArray = JsonUtils.GetJson(json, "changeLog");
			LitJson.JsonData[] jsons = JsonUtils.ToArray(jsonArray);
			if (jsons == null || jsons.Length == 0)
			{
				Debug.Log("[UINoticeBoard] UINoticeBoard's data Is Null", null);
				yield break;
			}
			// Only the first change-log entry is shown.
			LitJson.JsonData jsonContent = jsonArray[0];
			string title = JsonUtils.GetString(jsonContent, "title", string.Empty);
			string img = JsonUtils.GetString(jsonContent, "img", string.Empty);
			string desc = JsonUtils.GetString(jsonContent, "desc", string.Empty);
			Coroutine init = CoroutineProxy.Start(UINoticeBoard.Initialize());
			yield return init;
			if (UINoticeBoard.Instance != null)
			{
				// SetContent already makes one image attempt. AudoLoadImage then keeps reloading
				// until an attempt succeeds.
				yield return UINoticeBoard.Instance.SetContent(img, title, desc);
				UINoticeBoard.Instance.c_image = CoroutineProxy.Start(UINoticeBoard.Instance.AudoLoadImage(img));
			}
			// Showing waits for a frame where the game isn't busy and the camera is in play or
			// island mode.
			while (Global.busy || !Global.camera.isPlayOrIsland)
			{
				yield return 0;
			}
			UINoticeBoard.Show(true);
		}
		else
		{
			Debug.LogError("公告板获取数据失败 返回：" + JsonUtils.GetInt(json, "ret", int.MinValue), null);
		}
		yield return 0;
		yield break;
	}

	public void Close()
	{
		UINoticeBoard.Read();
		CoroutineProxy.Start(UINoticeBoard.Instance.popup.Hide(false));
		if (UINoticeBoard.Instance.c_image != null)
		{
			CoroutineProxy.Stop(UINoticeBoard.Instance.c_image);
		}
		// Destruction is delayed: the sprite goes after 5 s and the board after 10 s, while the
		// popup hide runs.
		if (this._image != null && this._image.sprite != null)
		{
			UnityEngine.Object.Destroy(this._image.sprite, 5f);
		}
		UnityEngine.Object.Destroy(base.gameObject, 10f);
	}

	private static IEnumerator Initialize()
	{
		if (UINoticeBoard.Instance == null)
		{
			UINoticeBoard.request = new GameAssetRequest[2];
			UINoticeBoard.request[0] = GameAssets.LoadAsync<GameObject>("NoticeBoard/UI_NoticeBoard");
			yield return UINoticeBoard.request[0];
			GameObject go = UnityEngine.Object.Instantiate<GameObject>(UINoticeBoard.request[0].asset as GameObject);
			go.name = "UI_NoticeBoard";
			UINoticeBoard.Instance = go.GetComponent<UINoticeBoard>();
		}
		yield break;
	}

	private static void Show(bool requestData = true)
	{
		if (UINoticeBoard.Instance == null)
		{
			Debug.LogError("UIMessage is not initialized.", null);
			return;
		}
		CoroutineProxy.Start(UINoticeBoard.Instance.popup.Show(false));
	}

	private IEnumerator SetContent(string imgUrl, string title, string content)
	{
		if (string.IsNullOrEmpty(imgUrl))
		{
			Debug.LogWarning("公告板图片地址不对", null);
		}
		// All three loads run at once. The waits return only after each one has finished,
		// whichever ends first.
		Coroutine c_img = CoroutineProxy.Start(this.LoadImage(imgUrl));
		Coroutine c_title = CoroutineProxy.Start(this.LoadTitle(title));
		Coroutine c_content = CoroutineProxy.Start(this.LoadString(content));
		yield return c_title;
		yield return c_content;
		yield return c_img;
		yield break;
	}

	private IEnumerator LoadImage(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			Debug.LogError("UINoticeBoard加载图片失败", null);
		}
		else
		{
			WWW www = new WWW(Global.CdnUrl + "img/changeLog/" + url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				// The rect covers the whole texture. Pivot (0.5, 1) anchors the sprite at its top
				// centre.
				this._sprite = Sprite.Create(www.texture, new Rect(0f, 0f, (float)www.texture.width, (float)www.texture.height), new Vector2(0.5f, 1f));
				this._image.sprite = this._sprite;
				this.imageLoadSuccess = true;
			}
			else
			{
				Debug.LogError(www.error, null);
				this.imageLoadSuccess = false;
			}
			www.Dispose();
		}
		yield break;
	}

	private IEnumerator AudoLoadImage(string url)
	{
		// Each pass starts a new download. A failed attempt leaves imageLoadSuccess false, so the
		// loop runs again.
		while (!this.imageLoadSuccess)
		{
			Coroutine c_img = CoroutineProxy.Start(this.LoadImage(url));
			yield return c_img;
		}
		yield return 0;
		yield break;
	}

	private IEnumerator LoadTitle(string str)
	{
		this.title.text = str;
		yield return 0;
		yield break;
	}

	private IEnumerator LoadString(string content)
	{
		// The split keeps empty entries, so "a\n\nb" makes three rows with a blank middle one.
		string[] strs4Content = content.Split(new string[]
		{
			"\n"
		}, StringSplitOptions.None);
		int lenth = strs4Content.Length;
		UINoticeBoard.request[1] = GameAssets.LoadAsync<GameObject>("NoticeBoard/UI_NoticeBoardItem");
		yield return UINoticeBoard.request[1];
		GameObject itemPrefab = UINoticeBoard.request[1].asset as GameObject;
		for (int i = 0; i < lenth; i++)
		{
			GameObject go = UnityEngine.Object.Instantiate<GameObject>(itemPrefab);
			// Rows are added under ListRoot in line order, reset to the local origin and unit
			// scale.
			go.transform.SetParent(this.ListRoot);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.GetComponent<UINoticeBoardItem>().LoadString(strs4Content[i]);
		}
		yield return 0;
		yield break;
	}

	private static bool IsRead()
	{
		string readDate = PlayerPrefs.GetString(UINoticeBoard.str_PlayerPrefab + Global.userData.uid, "00000000");
		// The stored value is the date of the last read, and containing today's date counts as
		// already read.
		if (readDate.Contains(Utils.GetDate()))
		{
			Debug.Log("has read noticeboard", null);
			return true;
		}
		Debug.Log("has not read noticeboard", null);
		return false;
	}

	private static void Read()
	{
		PlayerPrefs.SetString(UINoticeBoard.str_PlayerPrefab + Global.userData.uid, Utils.GetDate());
	}
}
