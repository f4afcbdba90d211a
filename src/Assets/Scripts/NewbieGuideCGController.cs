/*
 * Publishes the most recently awakened instance and its two scene objects statically.
 */
using UnityEngine;

public class NewbieGuideCGController : MonoBehaviour
{
	public static NewbieGuideCGController Instance;

	public GameObject elfIsland;

	public GameObject unicorn;

	private void Awake()
	{
		Instance = this;
	}
}
