/*
 * Passes a key such as A_1, built from the grandparent and parent names, to the parent
 * UIIslandUpgrade.
 */
using UnityEngine;
using UnityEngine.Events;

public class IslandUpgradeItem : MonoBehaviour
{
	public void upgrade()
	{
		GetComponentInParent<UIIslandUpgrade>().upgradeItem(transform.parent.parent.name + "_" + transform.parent.name, 0.2f);
	}
}
