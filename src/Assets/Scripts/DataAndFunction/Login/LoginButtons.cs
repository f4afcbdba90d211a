/*
 * Loads the login-button prefab for the current platform under this object and hooks its buttons
 * to the parent LoginController's login handlers. Load is a coroutine. Each branch checks whether
 * its buttons already exist, so calling Load again adds no copies. The asset request from the last
 * load is kept so that OnDestroy can unload it.
 */
using System.Collections;
using UnityEngine;

public class LoginButtons : MonoBehaviour
{
	private GameAssetRequest request;

	private LoginController controller;

	private FacebookButtons facebookButtons;

	private TencentButtons tencentButtons;

	private LineButtons lineButtons;

	private void Awake()
	{
		// The controller is found among the parents in Awake, so Load must run after Awake or
		// adding the listeners would dereference null.
		controller = base.gameObject.GetComponentInParent<LoginController>();
	}

	public IEnumerator Load()
	{
		GameObject go;
		// Tencent builds get QQ and WX buttons, and every other platform gets guest and Facebook
		// buttons.
		if (Global.platform == Platform.Tencent && tencentButtons == null)
		{
			request = GameAssets.LoadAsync<GameObject>("Login/TencentButtons");
			yield return request;
			go = Object.Instantiate(request.asset as GameObject);
			go.transform.SetParent(base.transform, false);
			tencentButtons = go.GetComponent<TencentButtons>();
			tencentButtons.QQButton.onClick.AddListener(controller.OnQQLogin);
			tencentButtons.WXButton.onClick.AddListener(controller.OnWXLogin);
		}
		else if (Global.platform != Platform.Tencent && facebookButtons == null)
		{
			request = GameAssets.LoadAsync<GameObject>("Login/FacebookButtons");
			yield return request;
			go = Object.Instantiate(request.asset as GameObject);
			go.transform.SetParent(base.transform, false);
			facebookButtons = go.GetComponent<FacebookButtons>();
			facebookButtons.guestButton.onClick.AddListener(controller.OnGuestLogin);
			facebookButtons.facebookButton.onClick.AddListener(controller.OnFBLogin);
			if (Utils.IsWebGL())
			{
				Debug.LogError("WebGL游客可以登录");
				facebookButtons.guestButton.gameObject.SetActive(true);
			}
		}
	}

	private void OnDestroy()
	{
		if (request != null)
		{
			request.Unload();
		}
	}
}
