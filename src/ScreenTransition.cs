/*
 * Base for screen transitions: SetActive calls TransitionToActive only when the state changes and
 * then records it, and the default transition toggles the owner and this object.
 */
using System;
using UnityEngine;

public abstract class ScreenTransition : MonoBehaviour
{
	public bool Active { get; protected set; }

	public virtual void SetActive( bool setActive, GameObject owner = null, Action updateCallback = null )
	{
		if ( Active != setActive )
			TransitionToActive( setActive, owner, updateCallback );

		Active = setActive;
	}

	protected virtual void TransitionToActive( bool setActive, GameObject owner, Action callback )
	{
		owner.OrNull()?.SetActive( setActive );
		gameObject.OrNull()?.SetActive( setActive );
	}
}
