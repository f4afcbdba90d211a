/*
 * Inspector-set component with one IslandLoading per island, three slots by default.
 */
using UnityEngine;

// 三个偷钱岛各自的加载进度
public class StealIslandLoading : MonoBehaviour
{
	public IslandLoading[] loadings = new IslandLoading[3];
}
