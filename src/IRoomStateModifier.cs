/*
 * Base room modifier. It is initialized from its data and the room manager, then supplies an icon,
 * localization keys and an int that depends on a character.
 */
using UnityEngine;

public interface IRoomStateModifier : ILocalizationParamInt
{
    void Initialize(RoomModifierData roomModifierData, RoomManager roomManager);

    Sprite GetIcon();
    string GetDescriptionKey();
    string GetDescriptionKeyInPlay();
    string GetExtraTooltipTitleKey();
    string GetExtraTooltipBodyKey();
    int GetDynamicInt(CharacterState characterContext);
}
