/*
 * Contract for a UI element that exposes its Unity component, typed sub-components, the control
 * mapping fired on click, its highlight and select audio types, and whether it can be activated.
 */
using UnityEngine;
using static InputManager;
using static SoundManager;

namespace LansaLix
{
    public interface IGameUIComponent
    {
        Component component { get; }
        bool HasUISubComponent<T>() where T : class, IGameUISubComponent;
        T GetUISubComponent<T>() where T : class, IGameUISubComponent;

        Controls GetOnClickedMappingID();
        bool IsOnClickedMappingID(Controls type);

        bool IsGameUIComponent(IGameUIComponent other);

        ButtonAudioType GetButtonHighlightedAudioType();
        ButtonAudioType GetButtonSelectedAudioType();
        string GetButtonSelectedCustomTrigger();

        bool CanBeActivated();
    }
}
