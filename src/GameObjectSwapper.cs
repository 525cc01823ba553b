/*
 * Activates one object from a serialized list by index and deactivates the rest; the bool form
 * picks index 0 or 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectSwapper : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> gameObjects;

	public void SetAlternativeState(bool alternative)
	{
		SetState(alternative ? 1 : 0);
	}

	public void SetState(int index)
	{
		// Out-of-range indices are clamped, so index 5 with three objects selects the last one.
		index = Mathf.Clamp(index, 0, gameObjects.Count - 1);
		for (int i = 0; i < gameObjects.Count; i++)
		{
			gameObjects[i].SetActive(i == index);
		}
	}
}
