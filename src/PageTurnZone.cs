/*
 * Provides a selectable zone that turns a page when submitted and sets the cursor style while
 * hovered. Pointer enter and exit change the hover state, and Submit sends the zone's direction
 * through pageTurnSignal. SetEnabled hides the zone's graphics and, when disabling, clears the
 * hover and restores the default cursor.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class PageTurnZone : GameUISelectable
{
	public enum TurnDir
	{
		/// <summary>
		/// Left and Right are -1 and 1, so a direction can be cast to a page offset.
		/// </summary>
		None = 0,
		Left = -1,
		Right = 1
	}

	[SerializeField]
	private TurnDir _direction;

	[SerializeField]
	private bool resetCursorOnPointerExit = true;

	[SerializeField]
	private InputManager.CursorStyle cursorStyle;

	[SerializeField]
	private Image indicator;

	private Graphic graphic;

	private bool hovered;

	public Signal<TurnDir> pageTurnSignal { get; private set; } = new Signal<TurnDir>();

	public TurnDir direction => _direction;

	public bool HandleInputMappingID(InputManager.Controls controls)
	{
		switch (controls)
		{
		case InputManager.Controls.PointerEnter:
			SetHovered(setHovered: true);
			break;
		case InputManager.Controls.PointerExit:
			SetHovered(setHovered: false);
			break;
		case InputManager.Controls.Submit:
			pageTurnSignal.Dispatch(_direction);
			// Only Submit counts as handled. Hover changes return false so other handlers still
			// see the pointer event.
			return true;
		}
		return false;
	}

	public void SetEnabled(bool setEnabled)
	{
		base.enabled = setEnabled;
		// The Graphic component is looked up once and cached.
		graphic = graphic ?? GetComponent<Graphic>();
		if ((bool)graphic)
		{
			graphic.enabled = setEnabled;
		}
		if ((bool)indicator)
		{
			indicator.enabled = setEnabled;
		}
		if (!base.enabled)
		{
			SetHovered(setHovered: false);
			// The cursor is reset even when resetCursorOnPointerExit is false, so a disabled zone
			// never leaves its cursor showing.
			InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
		}
	}

	private void SetHovered(bool setHovered)
	{
		// Requests go out only when the hover state actually changes. When
		// resetCursorOnPointerExit is false, leaving the zone leaves the cursor unchanged.
		if (hovered != setHovered)
		{
			hovered = setHovered;
			if (hovered || resetCursorOnPointerExit)
			{
				InputManager.cursorStyleRequest.Dispatch(hovered ? cursorStyle : InputManager.CursorStyle.Default);
			}
		}
	}

	private void OnDestroy()
	{
		// Clearing the hover here lets a destroyed zone that is hovered reset the cursor.
		SetHovered(setHovered: false);
	}
}
