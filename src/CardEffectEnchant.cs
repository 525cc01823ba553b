using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Aura of an enchanter unit: while the enchanter lives, every other unit of the target team on
/// its floor carries the effect's status stacks. The set is refreshed whenever spawn points change
/// (ICardEnchantEffect); units that leave the floor lose the stacks, and all of them lose the
/// stacks when the enchanter dies. Stacks are added and removed with this type as the source, so
/// relics that scale enchantments scale both sides alike.
/// </summary>
public sealed class CardEffectEnchant : CardEffectBase, ICardEnchantEffect
{
    private CardEffectState cardEffectState;
    private CharacterState enchanter;
    private SaveManager saveManager;

    /// <summary>
    /// Units that currently carry this enchanter's stacks.
    /// </summary>
    private List<CharacterState> enchantedCharacters = new List<CharacterState>();
    private List<CharacterState> toProcessCharacters = new List<CharacterState>();

    public override bool CanApplyInPreviewMode => false;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);
        this.cardEffectState = cardEffectState;
    }

    /// <summary>
    /// Called once the enchanter has spawned. It binds this effect to that unit and enchants its
    /// floor straight away.
    /// </summary>
    public void SetEnchanterCharacter(CharacterState enchanter, SaveManager saveManager, MonsterManager monsterManager, HeroManager heroManager)
    {
        this.enchanter = enchanter;
        this.saveManager = saveManager;
        enchanter.AddDeathSignal(OnEnchanterDeath, true);
        UpdateEnchantment();
    }

    public void OnSpawnPointsChanged()
    {
        UpdateEnchantment();
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // The AfterSpawnEnchant trigger re-checks the floor, so a unit that just arrived is
        // enchanted even if no spawn point change has been reported yet.
        if (enchanter == null && cardEffectParams.selfTarget != null)
        {
            SetEnchanterCharacter(cardEffectParams.selfTarget, cardEffectParams.saveManager, cardEffectParams.combatManager.GetMonsterManager(), cardEffectParams.combatManager.GetHeroManager());
        }
        else
        {
            UpdateEnchantment();
        }
        yield break;
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
    {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
    {
        foreach (StatusEffectStackData item in cardEffectData.GetParamStatusEffects())
        {
            outStatusIdList.Add(item.statusId);
        }
    }

    private IEnumerator OnEnchanterDeath(CharacterDeathParams deathParams)
    {
        RemoveAllEnchantments();
        yield break;
    }

    /// <summary>
    /// Brings the enchanted set in line with the enchanter's floor: units that left it, died or
    /// stopped qualifying lose the stacks, and qualifying units not yet enchanted gain them.
    /// </summary>
    private void UpdateEnchantment()
    {
        if (enchanter == null || cardEffectState == null)
        {
            return;
        }
        if (saveManager != null && saveManager.PreviewMode)
        {
            return;
        }

        RoomState room = null;
        if (enchanter.IsAlive && !enchanter.IsDestroyed)
        {
            room = enchanter.GetSpawnPoint()?.GetRoomOwner();
        }
        if (room == null)
        {
            RemoveAllEnchantments();
            return;
        }

        toProcessCharacters.Clear();
        room.AddCharactersToList(toProcessCharacters, GetEnchantedTeam());
        toProcessCharacters.Remove(enchanter);
        for (int i = toProcessCharacters.Count - 1; i >= 0; i--)
        {
            if (!IsTargetValid(cardEffectState, toProcessCharacters[i], true))
            {
                toProcessCharacters.RemoveAt(i);
            }
        }

        for (int i = enchantedCharacters.Count - 1; i >= 0; i--)
        {
            CharacterState character = enchantedCharacters[i];
            if (!toProcessCharacters.Contains(character))
            {
                RemoveEnchantment(character);
                enchantedCharacters.RemoveAt(i);
            }
        }

        foreach (CharacterState character in toProcessCharacters)
        {
            if (!enchantedCharacters.Contains(character))
            {
                AddEnchantment(character);
                enchantedCharacters.Add(character);
            }
        }
        toProcessCharacters.Clear();
    }

    private Team.Type GetEnchantedTeam()
    {
        // With no target team set in the data the enchanter's own side is enchanted.
        Team.Type team = cardEffectState.GetTargetTeamType();
        return team == Team.Type.None ? enchanter.GetTeamType() : team;
    }

    private void AddEnchantment(CharacterState character)
    {
        StatusEffectStackData[] statusEffects = cardEffectState.GetParamStatusEffectStackData();
        if (statusEffects == null)
        {
            return;
        }
        CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams
        {
            fromEffectType = typeof(CardEffectEnchant),
            sourceIsHero = enchanter.GetTeamType() == Team.Type.Heroes
        };
        foreach (StatusEffectStackData statusEffect in statusEffects)
        {
            character.AddStatusEffect(statusEffect.statusId, statusEffect.count, addStatusEffectParams);
        }
    }

    private void RemoveEnchantment(CharacterState character)
    {
        // A unit already removed from combat has nothing left to take the stacks from.
        if (character == null || character.IsDestroyed)
        {
            return;
        }
        StatusEffectStackData[] statusEffects = cardEffectState.GetParamStatusEffectStackData();
        if (statusEffects == null)
        {
            return;
        }
        foreach (StatusEffectStackData statusEffect in statusEffects)
        {
            character.RemoveStatusEffect(statusEffect.statusId, false, statusEffect.count, false, null, typeof(CardEffectEnchant));
        }
    }

    private void RemoveAllEnchantments()
    {
        foreach (CharacterState character in enchantedCharacters)
        {
            RemoveEnchantment(character);
        }
        enchantedCharacters.Clear();
    }
}
