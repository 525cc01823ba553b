/*
 * On Awake, picks a random sprite from the list and assigns it to the sibling Image; an empty or
 * missing list leaves the sprite unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Image))]
public class RandomImage : MonoBehaviour
{
	[SerializeField]
	private List<Sprite> possibleSprites;

	private void Awake()
	{
		if (!possibleSprites.IsNullOrEmpty())
		{
			GetComponent<Image>().sprite = CoreUtil.RandomElement(possibleSprites, RngId.NonDeterministic);
		}
	}
}
