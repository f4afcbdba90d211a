/*
 * Loads a platform-specific logo prefab asynchronously and parents one instance under this
 * transform. Start picks the path from Global.platform, waits on the GameAssets request and then
 * instantiates the asset. OnDestroy unloads the request if one was made.
 */
using System.Collections;
using UnityEngine;

public class GameLogo : MonoBehaviour
{
	public Transform loginButtons;
#pragma warning disable 0414
	private UnityEngine.UI.CanvasScaler scaler;
#pragma warning restore 0414
	private GameAssetRequest request;

	// Use this for initialization
	IEnumerator Start()
	{
		var path = string.Empty;

		switch (Global.platform)
		{
			case Platform.Aladin:
			case Platform.Oasis:
			case Platform.Funplus:
			{
				path = "Login/Logo_Facebook";
			}
				break;
			case Platform.Tencent:
			{
				path = "Login/Logo_Tencent";
			}
				break;
            // These platforms, and any platform not listed, keep the empty path, so no logo is
            // loaded.
            case Platform.TalviTec:
            case Platform.OneStore:
            break;
		}

		if (!string.IsNullOrEmpty(path))
		{
			request = GameAssets.LoadAsync<GameObject>(path);
			yield return request;
			var go = GameObject.Instantiate(request.asset as GameObject);
			// Passing false keeps the prefab's local layout instead of its world position.
			go.transform.SetParent(transform, false);
		}
	}

	void OnDestroy()
	{
		if (request != null)
		{
			request.Unload();
		}
	}
}
