/*
 * Base for validators that decide where the selected card may be aimed. It holds the active card
 * and the selection behaviour, and leaves validity checks, highlighting and target lists to
 * subclasses. TargetWrapper stands for one possible target, which can be a targeting effect, a
 * spawn-point UI, a character or a bare transform. It caches the world position captured when that
 * target was set, and can also report the live position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TargetValidator
{
    /// <summary>
    /// Any combination of its four sources may be set. The cached position always comes from the
    /// most recent setter that accepted a value.
    /// </summary>
    public class TargetWrapper
    {
        ParticleSystem paramTargetingFX;
        SpawnPointUI paramSpawnPointUI;
        CharacterState paramCharacterState;
        Transform paramTransform;
        Vector3 targetWorldPosition = Vector3.zero;

        public ParticleSystem GetParamSpriteRenderer()
        {
            return paramTargetingFX;
        }
        public SpawnPointUI GetParamSpawnPointUI()
        {
            return paramSpawnPointUI;
        }

        public CharacterState GetParamCharacterState()
        {
            return paramCharacterState;
        }

        public Transform GetParamTransform()
        {
            return paramTransform;
        }

        public Vector3 GetTargetWorldPosition()
        {
            return targetWorldPosition;
        }

        /// <summary>
        /// Reads the live position with a fixed precedence: targeting effect, then spawn point,
        /// then character, then transform. If none is set, it falls back to the cached position.
        /// </summary>
        public Vector3 GetCurrentTargetWorldPosition()
        {
            if (paramTargetingFX != null)
            {
                return paramTargetingFX.transform.position;
            }

            if (paramSpawnPointUI != null)
            {
                return paramSpawnPointUI.transform.position;
            }

            if (paramCharacterState != null)
            {
                return paramCharacterState.transform.position;
            }

            if (paramTransform != null)
            {
                return paramTransform.position;
            }

            return targetWorldPosition;
        }

        /// <summary>
        /// A null argument is ignored, keeping the earlier source and position; the spawn-point and
        /// character setters behave the same way.
        /// </summary>
        public void SetParamTargetingFX(ParticleSystem setSpriteRenderer)
        {
            if (setSpriteRenderer != null)
            {
                paramTargetingFX = setSpriteRenderer;
                targetWorldPosition = setSpriteRenderer.transform.position;
            }
        }

        public void SetParamSpawnPointUI(SpawnPointUI setSpawnPointUI)
        {
            if (setSpawnPointUI != null)
            {
                paramSpawnPointUI = setSpawnPointUI;
                targetWorldPosition = setSpawnPointUI.transform.position;
            }
        }

        public void SetParamCharacterState(CharacterState setCharacterState)
        {
            if (setCharacterState != null)
            {
                paramCharacterState = setCharacterState;
                targetWorldPosition = setCharacterState.transform.position;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no null check before reading the position.
        /// </summary>
        public void SetTransform(Transform transform)
        {
            paramTransform = transform;
            targetWorldPosition = transform.position;
        }
    }

    protected CardState activeCard;
    protected CardSelectionBehaviour selectionBehaviour;
    /// <summary>
    /// A single wrapper reused for "no target" keyboard selection and repositioned on every
    /// request, so all callers share the same instance.
    /// </summary>
    protected TargetWrapper keyboardNoTarget = new TargetWrapper();

    public TargetValidator(CardSelectionBehaviour selectionBehaviour)
    {
        this.selectionBehaviour = selectionBehaviour;
    }

    public bool IsSpawnerCard()
    {
        // A card counts as a spawner only when a card is active and its type is Monster.
        return activeCard != null && activeCard.GetCardType() == CardType.Monster;
    }

    public void SetActiveCard(CardState selectedCard)
    {
        activeCard = selectedCard;
    }

    public CardState GetActiveCard()
    {
        return activeCard;
    }

    public abstract bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null);
    public abstract void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom);
    public abstract void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom);
    public abstract List<TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI);

    public virtual TargetWrapper GetKeyboardNoTarget(RoomTargetingUI targetingUI)
    {
        // Moves the shared wrapper to the targeting UI's no-target center before returning it.
        keyboardNoTarget.SetTransform(targetingUI.GetKeyboardNoTargetCenter());
        return keyboardNoTarget;
    }

    public virtual int GetKeyboardDefaultTargetIndex(List<TargetWrapper> targets)
    {
        // Defaults to the first target, or returns -1 when the list is empty.
        if (targets.Count > 0)
        {
            return 0;
        }
        return -1;
    }
}
