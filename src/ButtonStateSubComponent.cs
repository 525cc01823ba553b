/*
 * Switches a button part on only in the states listed for it; each subclass defines what on and
 * off mean.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public abstract class ButtonStateSubComponent : MonoBehaviour
{
	[SerializeField]
	private List<GameUISelectableButton.State> activeInStates;

	public void ApplyState(GameUISelectableButton.State setState)
	{
		bool active = activeInStates.Contains(setState);
		SetActive(active);
	}

	protected abstract void SetActive(bool active);
}
