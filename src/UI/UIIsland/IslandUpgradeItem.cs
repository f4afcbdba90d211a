using UnityEngine;
using UnityEngine.Events;

public class IslandUpgradeItem : MonoBehaviour
{
	public void upgrade()
	{
		SendMessageUpwards("upgradeItem", (transform.parent.parent.name + "_" + transform.parent.name));
	}
}
