/*
 * Shows a character's max attack or max health while this selectable is hovered, depending on the
 * stat it is set to.
 */
using LansaLix;
using UnityEngine;

public class CharacterStatUISelectable : GameUISelectable
{
    private enum Stat
    {
        Attack,
        Health,
    }

    [SerializeField]
    private Stat stat;

    private CharacterState characterState;

    private bool hovered;

    public void SetHovered(bool setHovered)
    {
        // A repeated call with the same state does nothing. hovered is stored before the checks
        // below, so it tracks the last request even when nothing is shown.
        if (setHovered == hovered)
            return;

        hovered = setHovered;
        
        // The parent lookup is cached after it succeeds; a null result is looked up again on the
        // next call.
        characterState = characterState ?? GetComponentInParent<CharacterState>();
        if (characterState == null || !characterState.IsAlive || characterState.IsPyreHeart())
            return;

        switch (stat)
        {
            case Stat.Attack:
                characterState.GetCharacterUI().SetShowMaxAttack(characterState, hovered);
                break;
            case Stat.Health:
                characterState.GetCharacterUI().GetHealthBarUI().SetShowMaxHp(hovered);
                break;
        }
    }
}
