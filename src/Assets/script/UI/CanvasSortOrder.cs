using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasSortOrder : MonoBehaviour {
	public enum Order {
		Game,
		Login,
		Guide,
		Loading,
		Tip,
		Update,
		Splash
	}
	public Order order = Order.Game;

	private static Order[] sort = {
		Order.Game,
		Order.Guide,
		Order.Loading,
		Order.Login,
		Order.Tip,
		Order.Update,
		Order.Splash
	};

	private void Awake() {
		#if UNITY_5_5_OR_NEWER
		Canvas canvas = GetComponent<Canvas>();
		canvas.sortingOrder = GetSortingOrder(order);
		#endif
	}

	public static int GetSortingOrder(Order order) {
		return System.Array.IndexOf<Order>(sort, order);
	}
}
