/*
 * Holds the steal screen's panel prefabs, assigned in the Inspector.
 */
using UnityEngine;

// 预制体 Steal/Steal 上的组件，StealController 初始化时从这里实例化偷钱界面
public class StealAssets : MonoBehaviour
{
	public GameObject cashKingPanel;
	public GameObject userPanel;
	public GameObject islandLoading;
	public GameObject stealMoney;
}
