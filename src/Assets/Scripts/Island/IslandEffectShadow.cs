/*
 * Activates exactly one of the assigned shadow objects, falling back to the first when the index
 * is out of range.
 */
using UnityEngine;

public class IslandEffectShadow : MonoBehaviour 
{
	public GameObject[] shadows;

	public void SetShadow(int shadowIndex = 0)
	{
		if (shadowIndex < 0 || shadowIndex >= shadows.Length)
		{
			shadowIndex = 0;
		}
		for (int i = 0; i < shadows.Length; i++)
		{
			shadows[i].SetActive(i == shadowIndex);
		}
	}
}
