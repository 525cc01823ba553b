/*
 * Gives a GameObject an IGameUIComponent that UI code can find and compare, but that never acts:
 * it maps to no control, plays no button audio, has no subcomponents and reports that it cannot be
 * activated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
/// <summary>
/// Hitboxes for selectables that make gameUI selecting easier
/// </summary>
public class GameUIRaycastTarget : MonoBehaviour, IGameUIComponent
{
	public Component component => this;

	public InputManager.Controls GetOnClickedMappingID() => InputManager.Controls.NONE;
	public bool IsOnClickedMappingID( InputManager.Controls type ) => GetOnClickedMappingID() == type;
	public bool IsGameUIComponent( IGameUIComponent other ) => this == other;
	public T GetUISubComponent<T>() where T : class, IGameUISubComponent => null;
	public bool HasUISubComponent<T>() where T : class, IGameUISubComponent => false;
	public SoundManager.ButtonAudioType GetButtonHighlightedAudioType() => SoundManager.ButtonAudioType.NONE;
	public SoundManager.ButtonAudioType GetButtonSelectedAudioType() => SoundManager.ButtonAudioType.NONE;
	public string GetButtonSelectedCustomTrigger() => null;
	/// <summary>
	/// A GameUIControlMapping that resolves to this component therefore hides its prompt.
	/// </summary>
	public bool CanBeActivated() => false;
}
}
