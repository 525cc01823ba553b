/*
 * Serializable flag state for a map item, recording whether it has been claimed; marking it seen
 * sets the flag and marking it unseen clears it.
 */
using System;
using UnityEngine;

[Serializable]
public class EventState : IMapStateClaimable
{
	[SerializeField]
	protected bool claimed;

	public bool Claimed => claimed;

	public void MarkUnseen()
	{
		claimed = false;
	}

	public void MarkSeen()
	{
		claimed = true;
	}
}
