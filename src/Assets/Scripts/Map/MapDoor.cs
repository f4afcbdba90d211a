/*
 * Runs map entry and exit as coroutine sequences. ToMap raises the camera, waits for or requests
 * map data, initialises the map scene, plays the map camera, optionally runs the new-island
 * animation and finally lets the model move. ToMain tears these down in reverse and resets the
 * model's rotation and island number. currentMapControlStatus is shared between the two methods
 * and blocks overlapping transitions. SetModel must run first because both sequences dereference
 * mMap.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// 地图的进入与退出。相当于地图的控制台。
/// </summary>
public class MapDoor {
	/// <summary>
	/// 地图类（本工程的).
	/// </summary>
	Map mMap;
	/// <summary>
	/// 当前地图表现状态。
	/// </summary>
	MapControlStatus currentMapControlStatus = MapControlStatus.none;

	public IEnumerator ToMap(ToMapType toMapType = ToMapType.Normal) {
		#region 参数检测
		// 重新进入地图之类的操作
		{
			// Stays ToMap for the whole entry sequence until it becomes Map near the end, so
			// repeat calls during entry exit here.
			if (currentMapControlStatus==MapControlStatus.ToMap) {
				yield break;
			}
		}
		// 是否可以关闭出海交互界面
		{
			// The map UI can refuse entry, in which case no state has been changed yet.
			if (!MapManager.Instance.uiMap.ToMap()) {
				yield break;
			}
		}
		#endregion
		currentMapControlStatus = MapControlStatus.ToMap;
		// Every exit path after this point clears the lock again: both failure branches and the
		// normal path further down.
		Global.locked = true;				  // 时间锁
		EventCenter.Invoke("UIMainToggle", false);

		/* 相机的初始化动画 */
		yield return IslandToSky();

		/* 动画结束了，开始准备数据。 */

		#region 数据的初始化准备
		//玩家的鱼数开始计数
		CoroutineProxy.Start(MapModel.GetFishCount());

		/*等待：如果正在请求数据，不能下去*/
		while(MapManager.Instance.mapModel.requesting) {
			yield return 0;
		}
		/* 如果岛屿数据为空。请求（一般不会出现） */
		if (MapManager.Instance.mapModel.IslandInfos == null || MapManager.Instance.mapModel.IslandInfos[0].CurrentlLevel == -1) {
			if(MapManager.Instance.mapModel.requesting) {
				yield return new WaitForSeconds(0.5f);
			}
			// Yielding the returned Coroutine waits until the request has finished before
			// requestSuccess is read.
			Coroutine c_InitIslandInfos = CoroutineProxy.Start(MapManager.Instance.RequestMapData());
			yield return c_InitIslandInfos;
			if (!MapManager.Instance.mapModel.requestSuccess) {
				Debug.LogError("进入大地图失败，重新请求。");
				// InitMapFaile resets the status to none, so a later ToMap call can try again.
				yield return InitMapFaile();
				Global.locked = false;
				yield break;
			}
		}
		#endregion
		Utils.SetMainUIActive(false);						  // 主UI

		/* 相机 到达 callback */

		//事件中心的地图开启
		EventCenter.Invoke("MapEnter");
		yield return new WaitForSeconds(0.3f);
		yield return MapScene.Initialization(toMapType:toMapType);	// 大地图场景的初始化
		// requestSuccess is checked again because scene initialisation can leave it false even
		// after the data request succeeded.
		if (!MapManager.Instance.mapModel.requestSuccess) {
			// 寻岛不玩动画的话，不退出动画图片会存在。
			if (toMapType == ToMapType.FindNewIsland) {
				yield return Global.camera.EnableAnimator(true);
			}
			yield return InitMapFaile();
			Global.locked = false;
			yield break;
		}
		// Sets the far clip to 4.45 while on the map; ToMain restores 1000.
		SetCameraFarClipPlane(false);
		/* 等待：初始化完成 */
		while(!mMap.mapScene.IsInitAllParts) {
			yield return 0;
		}

		//开始UI地图的显示
		MapManager.Instance.uiMap.gameObject.SetActive(true);

		/* 后续处理 */
		// Road和Scene的shader修改成大地图的。（或者寻岛结束停止动画）
		if (toMapType == ToMapType.FindNewIsland) {	
			// islandId is used 1-based here, hence the -1. The loop waits until the road object
			// for that island exists before its shader is changed.
			while (mMap.RoadSAndSceneSRoot == null || mMap.RoadSAndSceneSRoot.RoadS == null || mMap.RoadSAndSceneSRoot.RoadS[Global.islandData.islandId - 1] == null) {
				yield return 0;
			}
			mMap.RoadSAndSceneSRoot.ChangeShader(Global.islandData.islandId);
		}
		yield return Global.camera.Play(CameraStatus.Map);
		yield return new WaitForSeconds(0.1f);

		#region 结束地图的初始化，进入地图，不可交互状态
		Global.locked = false;
		#endregion

		/* 寻岛后的动画 */
		if (toMapType == ToMapType.FindNewIsland) {
			yield return FindNewIsland();
		}

		#region 地图正式进入
		// The status becomes Map only after the new-island animation, so ToMain keeps refusing
		// until that point.
		currentMapControlStatus = MapControlStatus.Map;
		#endregion

		#region 地图船的点击状态

		yield return new WaitForSeconds(1f);//这个是为了解决偶尔会出现船无法点击的bug。但治标不治本。
		#endregion

		while (MapManager.Instance.mapModel == null) {
			yield return 0;
		}
		// Map movement is enabled only at the very end of entry.
		MapManager.Instance.mapModel.canMove = true;
	}

	/// <summary>
	/// 返回城市
	/// </summary>
	/// <returns></returns>
	public IEnumerator ToMain () {

		// Leaving is refused during either transition, while the ship guide runs, or while the map
		// UI reports an animation.
		if (currentMapControlStatus ==MapControlStatus.ToIsland ||
			currentMapControlStatus ==MapControlStatus.ToMap    ||
			MapShipGuide.isGuiding || MapManager.Instance.uiMap.UIAnimation()) {
			yield break;
		}

		currentMapControlStatus = MapControlStatus.ToIsland;

		/* 摧毁船的升级动画。 */
		GameObject ShipLevelUpGO = GameObject.Find("ShipLevelUp(Clone)");
		if (mMap.shipClick != null && ShipLevelUpGO != null) {
			MonoBehaviour.Destroy(ShipLevelUpGO);
		}

		// 引导退出大地图
		if (MapManager.Instance.mapshipguide != null && MapManager.Instance.mapshipguide.NeedGuide) {
			MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
		}
		// 相机变换
		yield return Global.camera.Play(CameraStatus.Sky);
		// 各部分的释放
		yield return mMap.mapScene.Release();
		SetCameraFarClipPlane(true);
		yield return BackMain();

		MapManager.Instance.uiMap.Release ();
		currentMapControlStatus = MapControlStatus.Island;
		/* 相关数据的初始化 */
		if (MapManager.Instance.mapModel != null) {
			MapManager.Instance.mapModel.Rotation = 0;
			MapManager.Instance.mapModel.CurrentIslandNum = -1;
		}
	}

	#region 私有
	/// <summary>
	/// 点击地图上的发现新岛屿.
	/// </summary>
	/// <returns>The new island.</returns>
	IEnumerator FindNewIsland() {
		string textContent = AssetBundleManager.islandAssets[Global.islandData.islandId].islandName;
		// Show is started on the UI object and not awaited, so the banner runs alongside road
		// building. Hide is awaited one second after the roads are done.
		MapManager.Instance.uiMap.StartCoroutine(MapManager.Instance.uiMap.SharkUI.Show(textContent));
		
		// 过程
		yield return mMap.mapOperate.FindNewIslandBuildRoad();
		
		yield return new WaitForSeconds(1f);
		
		yield return MapManager.Instance.uiMap.SharkUI.Hide();
	}
	/// <summary>
	/// 如果地图数据初始化失败
	/// </summary>
	/// <returns></returns>
	IEnumerator InitMapFaile() {
		Debug.LogError("大地图数据初始化失败");
		currentMapControlStatus = MapControlStatus.none;
		yield return GoBackForRequestFail();
		
	}

	/// <summary>
	/// 如果地图数据初始化失败
	/// </summary>
	/// <returns></returns>
	IEnumerator GoBackForRequestFail() {
		yield return BackMain();

		MapManager.Instance.uiMap.Release ();
	}

	/// <summary>
	/// 回主界面的动画.
	/// </summary>
	/// <returns>The main.</returns>
	IEnumerator BackMain() {
		yield return Global.camera.Play(Global.camera.skyBackStatus);
		// The main UI is not re-enabled while a new-island search is in progress.
		if (!Global.isFindingNewIsland) {
			Utils.SetMainUIActive(true);
		}
	}
	/// <summary>
	/// 岛屿回到空中.
	/// </summary>
	/// <returns>The to sky.</returns>
	IEnumerator IslandToSky() {
		// Waits for any camera move still playing toward play or island before starting the sky
		// move.
		while (Global.camera.status == CameraStatus.ToPlay || Global.camera.status == CameraStatus.ToIsland) {
			yield return 0;
		}
		yield return Global.camera.Play(CameraStatus.Sky);
	}
		
	/// <summary>
	/// 设置Sky状态的camera的最远距.  变大是因为大地图需要大.
	/// </summary>
	/// <param name="far">If set to <c>true</c> far.</param>
	void SetCameraFarClipPlane(bool far) {
		Global.camera.cameraComponent.farClipPlane = far ? 1000 : 4.45f;
	}
	#endregion

	public void SetModel(Map map) {
		this.mMap = map;
	}

	public void Release() {
		mMap = null;
	}
}
