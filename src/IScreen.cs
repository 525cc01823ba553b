/*
 * Describes a UI screen. It reports its name, priority and HUD state, and whether it blocks
 * interactions. It also accepts calls to allow initialization, activate, show, set interactivity,
 * handle input and input-device changes, pick the UI to select, and handle base screen changes.
 */
using UnityEngine;
using LansaLix;

public interface IScreen
{
    ScreenName GetScreenName();
    ScreenManager.ScreenPriority GetScreenPriority();
    Hud.State GetHudState();
    bool DoesBlockInteractions();

    void SetAllowInitialization(bool allow);
    void SetScreenActive(bool active);
    bool AllowUINavigation();
    bool IsInteractable();
    void SetScreenInteractable(bool interactable);
    void SetVisible(bool visible);
    bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID);
    void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousDeviceID);
    IGameUIComponent GetUIToSelectWhenInteractable(bool resetToDefault = false);

    bool HandleBaseScreenChange();
}
