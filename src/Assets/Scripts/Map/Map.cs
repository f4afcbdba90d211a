using UnityEngine;
using System.Collections;


/// <summary>
/// 大地图主类。必须跟随gameobject存在。
/// </summary>
public class Map {
	/// <summary>
	/// 地图场景
	/// </summary>
	MapScene mMapScene;
	/// <summary>
	/// 地图操作
	/// </summary>
	MapOperate mMapOperate;
	/// <summary>
	/// 船的点击.
	/// </summary>
	ShipClick mShipClick;
	/// <summary>
	/// 地图内的游戏逻辑数据，model.
	/// </summary>
	public MapModel mMapModel;
	/// <summary>
	/// 地图UI.
	/// </summary>
	public UI_Map mUiMap;

	MapDoor mapDoor;

	/// <summary>
	/// The MapDoor is created here but only gets this Map in SetModel, so entering or leaving the
	/// map needs SetModel first.
	/// </summary>
	public Map(MapModel mapModel) {
		this.mMapModel = mapModel;
		mapDoor = new MapDoor();
	}
	#region 属性

	/// <summary>
	/// 大地图场景.
	/// </summary>
	public MapScene mapScene {
		get {
			return mMapScene;
		}
	}
	/// <summary>
	/// 地图操作.
	/// </summary>
	public MapOperate mapOperate {
		get {
			return mMapOperate;
		}
	}
	/// <summary>
	/// 船的点击.
	/// </summary>
	public ShipClick shipClick {
		get {
			return mShipClick;
		}
	}
	#endregion

	void Release () {
	}

	/// <summary>
	/// 进入地图.
	/// </summary>
	public void ToMap() {
		CoroutineProxy.Start(C_ToMap());
	}

	/// <summary>
	/// 进入大地图
	/// </summary>
	/// <param name="toMapType">到达地图类型. 1.普通; 2.自动寻路; 3.寻找新岛.</param>
	/// <returns></returns>
	public IEnumerator C_ToMap(ToMapType toMapType = ToMapType.Normal) {
		yield return mapDoor.ToMap(toMapType: toMapType);
	}
	/// <summary>
	/// 回到城市.
	/// </summary>
	/// <returns></returns>
	public IEnumerator ToMain() {
		// Release runs only after the transition back has finished.
		yield return mapDoor.ToMain();
		Release();
	}
		
	/// <summary>
	/// 第一次。
	/// </summary>
	/// <param name="mapScene">Map scene.</param>
	/// <param name="mapOperate">Map operate.</param>
	public void SetModel(MapScene mapScene,MapOperate mapOperate,ShipClick shipClick) {
		this.mMapScene = mapScene;
		this.mMapOperate = mapOperate;
		this.mShipClick = shipClick;

		mapDoor.SetModel(this);
	}
	public void SetMapUI(UI_Map uiMap) {
		this.mUiMap = uiMap;
	}

	public void MoveToIsLand(ToMapType toMapType = ToMapType.Normal) {
		mMapOperate.MoveToIsLand(mMapOperate.GetIsland_For_IntoMap(toMapType));
	}

	/// <summary>
	/// 船的等级提升操作是否初始化
	/// </summary>
	/// <returns></returns>
	public bool ShipLevelUpIsInit()
	{
		return mShipClick.ShipLevelUpIsInit();
	}
	/// <summary>
	/// 等级0的船的路径节点，用于船的升级动画。
	/// </summary>
	/// <value>The level zero.</value>
	public Transform LevelZero {
		get{
			return mShipClick.LevelZero;
		}
	}
	public System.Collections.IEnumerator MoveToIsLandSlowly(int index, float speedFactor = 1) {
		Debug.LogError(index);
		yield return mMapOperate.MoveToIsLandSlowly(index, speedFactor);

	}

	/// <summary>
	/// 设置船的升级后的模型
	/// </summary>
	/// <returns></returns>
	/// <param name="islandNo">Island no.</param>
	/// <param name="shipLevel">Ship level.</param>
	/// <param name="seconds">Seconds.</param>
	public IEnumerator SetShipModelLevel(int islandNo,int shipLevel,float seconds) {
		// mMapOperate stays null until SetModel, so this waits for it instead of failing.
		while (mMapOperate==null)	// 当处于船的动画中去小黄时就会有这个问题。
		{
			yield return 0;
		}
		yield return mMapOperate.SetShipModelLevel(islandNo,shipLevel,seconds);
	}
		
	/// <summary>
	/// 当前 的 海区.玩家只有在这里，才能点击到船 
	/// 海区那里的小黄也只能飞到这里。 
	/// </summary>
	public Transform SeaAreaForNewbieGuide
	{
		get {
			// With no gangkou entries there is no sea area to point at, so null is returned.
			if (mMapScene.gangkou.Length==0)
			{
				return null;
			}
			return mMapScene.SeaAreaForNewbieGuide;
		}
	}

	/// <summary>
	/// destinationNO counts from 1. This is true when Rotation equals that island's position plus
	/// 0.015, within the tiny tolerance of Mathf.Approximately. For example, destination 2 with
	/// islandPosition[1] = 0.3 matches a rotation of 0.315.
	/// </summary>
	public bool NearDestination(int destinationNO) {
		return Mathf.Approximately(mMapModel.Rotation, islandPosition[destinationNO - 1] + 0.015f);
	}

	/// <summary>
	/// 大地图数组.例如islandPosition[0]表示第一个大地图.
	/// </summary>
	public float[] islandPosition{
		get {
			return mMapScene.IslandPosition;
		}
	}

	/// <summary>
	/// ilsand
	/// </summary>
	/// <value>The islands.</value>
	public GameObject[] Islands {
		get{
			return mMapScene.Islands;
		}
	}
		
	/// <summary>
	/// ilslands的根节点
	/// </summary>
	/// <value>The is land root.</value>
	public GameObject IsLandRoot {
		get {
			return mMapScene.IsLandRoot;
		}
	}

	/// <summary>
	/// getship根据（1-1）下标的位置.
	/// </summary>
	/// <returns>The ship positon by no.</returns>
	/// <param name="islandNo">Island no.</param>
	public Transform GetShipPositonByNO(int islandNo) {
		return mMapScene.GetShipPositonByNO(islandNo);
	}

	public RoadsRoot RoadSAndSceneSRoot {
		get {
			return mMapScene.RoadSAndSceneSRoot;
		}
	}

	/// <summary>
	/// 地图上面的寻岛锁的位置.
	/// </summary>
	public GameObject FindNewIslandLockIsland {
		get {
			return mMapScene.findNewIslandLockIsland;
		}
	}
}
