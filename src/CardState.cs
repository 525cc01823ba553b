/*
 * Holds the runtime state of one card built from a CardData: base cost and type, trait, effect and
 * trigger states, a permanent and a temporary set of upgrade modifiers, and the cached body and
 * damage text. Setup copies the data fields, builds traits, effects and triggers (including merged
 * cards), replays existing upgrades and starting upgrades, then renders text. Later changes arrive
 * through Upgrade, CopyPermanentUpgrades, CopyTemporaryUpgrades and the temporary-trait methods,
 * which add traits or triggers and usually re-render. Callers see traits through combinedTraits,
 * which RefreshCombinedCardTraits rebuilds lazily from base traits, temporary traits, trait
 * replacements and temporary upgrade traits. All text generation writes into one static
 * StringBuilder shared by every instance, so the generator calls must not interleave.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// For Unity serialization only the two private fields marked SerializeField (cardDataID and
/// cardModifiers) are stored; every other private field has to be rebuilt by Setup, and
/// LoadFromFile only restores the permanent modifiers.
/// </summary>
[System.Serializable]
public sealed class CardState : ILocalizationEffectPower, IFromFileLoadable, ICardDataAccessible
{
    /// <summary>
    /// GetCost clamps its result into CostFloor..CostCeiling: a base cost of 2 with a -5 upgrade
    /// gives 0, and a base of 98 with a +3 upgrade gives 99.
    /// </summary>
    public const int CostFloor = 0;
    public const int CostCeiling = 99;
    public const int HealFloor = 0;
    
    /// <summary>
    /// FormatTextAsUpgrade wraps highlighted text in one of these tags, the first for permanent
    /// modifiers and the second for temporary ones, e.g.
    /// &lt;upgradeHighlight&gt;text&lt;/upgradeHighlight&gt;.
    /// </summary>
    public const string UpgradeTextHighlightTag = "upgradeHighlight";
    public const string TempUpgradeTextHighlightTag = "tempUpgradeHighlight";
    
    //Only kept for timeline keys
    [SerializeField, HideInInspector]
    string cardDataID;
    
    /// <summary>
    /// Base cost copied from the data in Setup and not changed afterwards; every cost getter starts
    /// from this value.
    /// </summary>
    int cost;
    CardData.CostType costType;
    string titleKey;
    string assetName;
    string cardText;
    string damageText;
    string overrideDescriptionKey;
    /// <summary>
    /// Counter driven only by IncrementPlayCount and ResetPlayCount; Setup leaves it untouched.
    /// </summary>
    int scenarioPlayCount;
    Sprite sprite;
    GameObject cardArtPrefabVariant;
    CollectableRarity rarityType;
    string linkedClassID;
    ClassCardStyle classStyle;
    int unlockLevel;

    string masteryCardDataID;
    /// <summary>
    /// Setup copies the data's list into a new one, so adding or removing entries here does not
    /// change the CardData.
    /// </summary>
    List<CardData> sharedMasteryCards;

    bool targetsRoom;
    bool targetless;
    /// <summary>
    /// The override pile applies only while useRemoveFromStandByPileOverride is true;
    /// ClearRemoveFromStandByPileOverride resets both fields together.
    /// </summary>
    CardInitialKeyboardTarget initialKeyboardTarget;
    bool useRemoveFromStandByPileOverride;
    CardPile removeFromStandByPileOverride;

    [SerializeField, HideInInspector]
    CardStateModifiers cardModifiers = new CardStateModifiers();

    /// <summary>
    /// Battle-only upgrades and temporary traits; ResetTemporaryCardModifiers swaps in a fresh
    /// instance rather than clearing this one.
    /// </summary>
    CardStateModifiers temporaryCardModifiers = new CardStateModifiers();
    /// <summary>
    /// Language current at the last GenerateCardBodyText call; RefreshCardBodyTextLocalization
    /// compares it to decide whether the cached text is stale.
    /// </summary>
    string lastUpdateCardTextLanguage;

    /// <summary>
    /// Stays Invalid until Setup reads the data; TestValidity logs an error if the data still
    /// reports Invalid.
    /// </summary>
    CardType cardType = CardType.Invalid;
    
    /// <summary>
    /// RefreshCombinedCardTraits rebuilds only when this flag is set or when either modifier set's
    /// CombinedTraitsDirtyCount differs from the counts recorded in the next two fields at the last
    /// rebuild.
    /// </summary>
    bool refreshCombinedTraitsDirty = true;
    int refreshCombinedTraitsCardModifiersDirtyCount;
    int refreshCombinedTraitsTempCardModifiersDirtyCount;
    /// <summary>
    /// Reused between GenerateTraitAndStatusEffectText calls so collecting upgrade trait text does
    /// not allocate a new list each time.
    /// </summary>
    List<CardTraitTextInfo> combinedCollectedCardTraitTextInfos = new List<CardTraitTextInfo>();
    
    CoreSoundEffectData soundEffectData;

    RelicManager relicManager;
    List<string> cardLoreTooltipKeys;

    const string DamageTextSinglestrikeKey = "CardState_DamageText_Singlestrike";
    const string DamageTextMultistrikeKey = "CardState_DamageText_Multistrike";

    /// <summary>
    /// Static and shared by every CardState; each text helper clears it before writing, so nested
    /// or concurrent use would overwrite another caller's text.
    /// </summary>
    static StringBuilder stringBuilder = new StringBuilder(200);
    static List<string> cardTextSections = new List<string>(4);
    /// <summary>
    /// Scratch set for RefreshCombinedCardTraits, also static and cleared at the start of each
    /// rebuild.
    /// </summary>
    static HashSet<Type> combinedTraitTypes = new HashSet<Type>();
    
    /// <summary>
    /// True when any effect is a sacrifice effect; GetCurrentTraitEffectText returns empty text for
    /// such cards.
    /// </summary>
    bool IsSacrificeCard
    {
        get
        {
            if ( effects == null )
                return false;
            
            foreach ( var effect in effects )
            {
                if (effect.GetCardEffect() is CardEffectSacrifice )
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// IsCurrentlyDisabled treats any value other than NONE as disabled; this class only reads it.
    /// </summary>
    public UpgradeDisabledReason CurrentDisabledReason { get; set; }

    public bool IsCurrentlyDisabled()
    {
        return CurrentDisabledReason != UpgradeDisabledReason.NONE;
    }

    public enum UpgradeDisabledReason
    {
        NONE,
        CardType,
        NoSlots,
        NotEligible,
        AnimationActive,
        DoesNotApplyStatusEffects
    }

    /// <summary>
    /// Base traits from the data, merged cards and upgrades; removed or filtered traits are
    /// replaced by CardTraitDummy entries in place so the list keeps its length and order.
    /// </summary>
    List<CardTraitState> traits = new List<CardTraitState>();
    List<CardEffectState> effects = new List<CardEffectState>();
    List<CharacterTriggerData> effectTriggers = new List<CharacterTriggerData>();
    /// <summary>
    /// Triggers from the card data and merged cards; GenerateTriggerText renders only these, while
    /// upgradeTriggers are rendered by the upgrade text pass.
    /// </summary>
    List<CardTriggerEffectState> triggers = new List<CardTriggerEffectState>();
    List<CardTriggerEffectState> upgradeTriggers = new List<CardTriggerEffectState>();

    /// <summary>
    /// Traits callers see: base traits plus temporary traits and temporary upgrade traits, rebuilt
    /// by RefreshCombinedCardTraits and handed out only as copies.
    /// </summary>
    List<CardTraitState> combinedTraits = new List<CardTraitState>();

    /// <summary>
    /// Snapshot filled by CacheRoomStateCharactersAtTimeOfCardPlay and queried by
    /// CharacterInRoomAtTimeOfCardPlay.
    /// </summary>
    List<CharacterState> charactersInRoomAtTimeOfCardPlay = new List<CharacterState>();

    /// <summary>
    /// Leaves every field at its default with cardType Invalid; Setup must run before the card is
    /// used.
    /// </summary>
    public CardState() { }

    public CardState(CardData cardData, RelicManager setRelicManager = null, SaveManager saveManager = null, bool setupStartingUpgrades = true)
    {
        Setup(cardData, setRelicManager, saveManager, setupStartingUpgrades);
    }

    /// <summary>
    /// Order matters: merge card states are prepared on cardModifiers before traits, effects and
    /// triggers read merge data from it; traits and effects exist before upgrades are replayed;
    /// text is rendered last, once every trait, effect and trigger is in place. The lists are
    /// cleared first so Setup can be run again on the same instance.
    /// </summary>
    public void Setup(CardData setCardData, RelicManager setRelicManager = null, SaveManager saveManager = null, bool setupStartingUpgrades = true)
    {
        Log.Verbose(LogGroups.Gameplay, "Running CardState.Setup for " + setCardData.GetAssetKey());

        relicManager = setRelicManager;
        cardDataID = setCardData.GetID();
        titleKey = setCardData.GetNameKey();
        assetName = setCardData.GetAssetKey();
        cost = setCardData.GetCost();
        costType = setCardData.GetCostType();
        overrideDescriptionKey = setCardData.GetOverrideDescriptionKey();

        cardType = setCardData.GetCardType();
        targetsRoom = setCardData.GetTargetsRoom();
        targetless = setCardData.GetTargetless();

        // The data writes the prefab through an out parameter; it may be null, which the sound
        // lookup below handles.
        setCardData.GetCardArtPrefabVariant(out cardArtPrefabVariant);

        sprite = setCardData.GetSprite();
        rarityType = setCardData.GetRarity();
        initialKeyboardTarget = setCardData.GetInitialKeyboardTarget();

        var classData = setCardData.GetLinkedClass();
        // A card with no linked class gets ClassCardStyle.None.
        classStyle = classData?.GetCardStyle() ?? ClassCardStyle.None;
        linkedClassID = setCardData.GetLinkedClassID();
        unlockLevel = setCardData.GetUnlockLevel();

        masteryCardDataID = setCardData.GetMasteryCardDataID();
        sharedMasteryCards = new List<CardData>(setCardData.GetSharedMasteryCards());

        // effectTriggers is replaced wholesale below rather than cleared, and
        // temporaryCardModifiers is kept, so temporary traits and upgrades carry over into a
        // repeated Setup.
        traits.Clear();
        effects.Clear();
        triggers.Clear();
        upgradeTriggers.Clear();
        combinedTraits.Clear();
        refreshCombinedTraitsDirty = true;

        cardModifiers.SetupMergeCardStates(relicManager, saveManager);
        
        SetupTraits(setCardData, saveManager);
        SetupEffects(setCardData, saveManager);
        effectTriggers = setCardData.GetEffectTriggers();
        SetupTriggers(setCardData.GetCardTriggers(), triggers, saveManager);
        // Merge triggers are appended after the card's own, so in GenerateTriggerText they appear
        // after the base triggers.
        SetupTriggers(cardModifiers.GetMergeCardTriggers(saveManager), triggers, saveManager);
        // Replays traits and triggers of upgrades already held in cardModifiers, then, when
        // setupStartingUpgrades is true, applies the data's starting upgrades through Upgrade with
        // the animation suppressed.
        SetupCardModifierUpgrades(cardModifiers, setCardData, setupStartingUpgrades, saveManager);
        // No card data and no starting upgrades here, so only traits and triggers of temporary
        // upgrades already present are applied.
        SetupCardModifierUpgrades(temporaryCardModifiers);
        UpdateCardBodyText(saveManager);
        UpdateDamageText();
        cardLoreTooltipKeys = setCardData.GetCardLoreTooltipKeys();
        // soundEffectData is only assigned when the prefab has a sound holder; otherwise it keeps
        // whatever value it had before this Setup.
        if(cardArtPrefabVariant != null)
        {
            var cardArtSoundEffectHolder = cardArtPrefabVariant.GetComponent<CoreSoundEffectHolder>();
            
            if(cardArtSoundEffectHolder != null)
            {
                soundEffectData = cardArtSoundEffectHolder.SoundEffectData;
            }
        }

        TestValidity();
    }

    /// <summary>
    /// Restores only the permanent modifiers; traits, effects and text are not rebuilt here.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return cardModifiers.LoadFromFile(allGameData, saveManager);
    }

    /// <summary>
    /// Copies the source's upgrades into cardModifiers, then walks the source's upgrades (skipping
    /// any id in ignoreUpgrades) to drop upgrades they replace, add their traits and add their
    /// triggers, re-adds merge card content, and finally re-renders the body text.
    /// </summary>
    public void CopyPermanentUpgrades(CardStateModifiers srcMods, AllGameData allGameData, SaveManager saveManager, List<string> ignoreUpgrades = null)
    {
        srcMods.CopyUpgradesTo(cardModifiers, allGameData, ignoreUpgrades);

        foreach (var upgrade in srcMods.GetCardUpgrades())
        {
            var upgradeId = upgrade.GetCardUpgradeDataId();

            if (ignoreUpgrades != null && ignoreUpgrades.Contains(upgradeId))
                continue;

            // Checks against this card's cardModifiers, so an upgrade listed in the copied
            // upgrade's removal list is dropped here together with its triggers.
            RemoveRelevantUpgrades(upgrade, cardModifiers);
            SetupTraitUpgrades(upgrade);
            SetupTriggers(upgrade.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
        }

        // Merge effects and triggers come from this card's cardModifiers while merge traits come
        // from srcMods.
        SetupMergeCards(srcMods, saveManager);

        UpdateCardBodyText(saveManager);
    }

    /// <summary>
    /// Unlike CopyPermanentUpgrades there is no removal of replaced upgrades and no merge card
    /// handling, and the text is rendered without a SaveManager.
    /// </summary>
    public void CopyTemporaryUpgrades(CardStateModifiers srcMods, AllGameData allGameData, SaveManager saveManager, List<string> ignoreUpgrades = null)
    {
        srcMods.CopyUpgradesTo(temporaryCardModifiers, allGameData, ignoreUpgrades);

        foreach (var upgrade in srcMods.GetCardUpgrades())
        {
            var upgradeId = upgrade.GetCardUpgradeDataId();

            if (ignoreUpgrades != null && ignoreUpgrades.Contains(upgradeId))
                continue;

            SetupTraitUpgrades(upgrade);
            SetupTriggers(upgrade.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
        }

        UpdateCardBodyText();
    }
    
    /// <summary>
    /// Deduplicates by trait state name against the base traits only, so a merged trait already
    /// present is not added twice; a temporary trait with the same name does not block it.
    /// </summary>
    public void AddMergedTrait(CardTraitData traitData)
    {
        CardTraitState foundState = traits.Find(state => string.Equals(state.GetCardTraitData()?.GetTraitStateName(), traitData.GetTraitStateName()));
        
        if(foundState == null)
            AddTrait(traitData);
    }

    /// <summary>
    /// A trait type removed by any upgrade in either modifier set is still added, but as a
    /// CardTraitDummy so it shows no text and has no effect. With 3 traits, insertPosition 2 places
    /// the new state at index 2 in both lists; insertPosition 5, or none, appends it.
    /// </summary>
    public void AddTrait(CardTraitData traitData, int? insertPosition = null)
    {
        CardTraitState cardTraitState;

        var traitType = TypeNameCache.GetType(traitData.GetTraitStateName());
        if (IsUpgradeRemovedTrait(traitType, cardModifiers) || IsUpgradeRemovedTrait(traitType, temporaryCardModifiers))
        {
            cardTraitState = new CardTraitDummy();
        }
        else
        {
            cardTraitState = GetNewCardTraitState(traitData, false);
        }

        if (!insertPosition.HasValue || traits.Count < insertPosition.Value || combinedTraits.Count < insertPosition.Value)
        {
            traits.Add(cardTraitState);
            combinedTraits.Add(cardTraitState); //When adding a new trait, it might need to be in the combined traits list, we will refresh this list on the next trait request
        }
        else
        {
            traits.Insert(insertPosition.Value, cardTraitState);
            combinedTraits.Insert(insertPosition.Value, cardTraitState);
        }
        
        refreshCombinedTraitsDirty = true;
    }

    /// <summary>
    /// Only the first removable trait with that name is affected; in traits it becomes a
    /// CardTraitDummy at the same index, while in combinedTraits it is removed outright. The break
    /// right after the Remove also keeps the foreach from continuing over the changed list.
    /// </summary>
    void RemoveTrait(string traitStateName)
    {
        for (var i = 0; i < traits.Count; i++)
        {
            if (traits[i].GetTraitStateName() == traitStateName && traits[i].GetTraitIsRemovable())
            {
                traits.RemoveAt(i);
                traits.Insert(i, new CardTraitDummy());
                break;
            }
        }

        foreach (var cardTraitState in combinedTraits)
        {
            if (cardTraitState.GetTraitStateName() == traitStateName && cardTraitState.GetTraitIsRemovable())
            {
                combinedTraits.Remove(cardTraitState);
                break;
            }
        }

        refreshCombinedTraitsDirty = true;
    }
    
    /// <summary>
    /// Add a temporary action card trait.
    /// </summary>
    /// <param name="traitData"></param>
    public void AddTemporaryTrait(CardTraitData traitData, CardManager cardManager, bool ignoreUpgrade = false)
    {
        var traitType = TypeNameCache.GetType(traitData.GetTraitStateName());
        if (!ignoreUpgrade)
        {
            if (IsUpgradeRemovedTrait(traitType, cardModifiers)
                || IsUpgradeRemovedTrait(traitType, temporaryCardModifiers))
                return;
        }

        var cardTraitState = GetNewCardTraitState(traitData, false);

        temporaryCardModifiers.AddTemporaryTrait(cardTraitState);
        combinedTraits.Add(cardTraitState);
        cardTraitState.OnTraitAdded(this, cardManager);
    }

    /// <summary>
    /// Remove any temporary card traits that have the passed type.
    /// </summary>
    /// <param name="traitData"></param>
    public void RemoveTemporaryTrait(CardTraitData traitData)
    {
        List<CardTraitState> toRemove = new List<CardTraitState>();

        foreach (var temporaryCardTrait in temporaryCardModifiers.GetTemporaryTraits())
        {
            if (TypeNameCache.GetType(traitData.GetTraitStateName()) == temporaryCardTrait.GetType())
                toRemove.Add(temporaryCardTrait);
        }

        foreach (var cardTraitState in toRemove)
        {
            RemoveTemporaryTrait(cardTraitState);
        }
    }

    /// <summary>
    /// Removes a temporary card trait.
    /// </summary>
    /// <param name="cardTraitState"></param>
    public void RemoveTemporaryTrait(CardTraitState cardTraitState)
    {
        temporaryCardModifiers.RemoveTemporaryTrait(cardTraitState);
        combinedTraits.Remove(cardTraitState);
    }

    /// <summary>
    /// Re-renders the cached text only when the language changed since the last render;
    /// GenerateCardBodyText records the language for every call, including renders that do not
    /// update the cache.
    /// </summary>
    public void RefreshCardBodyTextLocalization()
    {
        if (lastUpdateCardTextLanguage != LocalizationUtil.CurrentLanguage)
            UpdateCardBodyText();
    }

    /// <summary>
    /// Builds four sections in order: traits and status effects, card effects, triggers, then
    /// upgrades. Each helper clears the shared builder and returns its string before the next one
    /// runs; the builder is then cleared again and the trimmed sections joined with a half line
    /// break between non-empty ones. For sections "A.", "", "B" and "" the result is "A." +
    /// HalfLineBreak + "B".
    /// </summary>
    public void GenerateCardBodyText(out string generatedText, bool highlightEntireUpgrades = false, string traitText = "", SaveManager saveManager = null)
    {
        lastUpdateCardTextLanguage = LocalizationUtil.CurrentLanguage;

        cardTextSections.Clear();

        cardTextSections.Add(GenerateTraitAndStatusEffectText());
        cardTextSections.Add(GenerateCardEffectText(traitText, saveManager));
        // When merged cards exist, spell on-cast triggers are left out of the trigger section.
        cardTextSections.Add(GenerateTriggerText(GetCardStateModifiers().HasMergedCards()));
        cardTextSections.Add(GenerateUpgradeText(highlightEntireUpgrades));

        stringBuilder.Clear();

        foreach (var cardSection in cardTextSections)
        {
            if (stringBuilder.Length > 0 && cardSection.Length > 0)
                stringBuilder.Append(LocalizationUtil.HalfLineBreak);
            stringBuilder.Append(cardSection.Trim());
        }

        generatedText = stringBuilder.ToString().Trim();
    }

    /// <summary>
    /// Renders base trait text first, skipping traits that come from upgrades (they are rendered
    /// highlighted by the collection pass below), multi-word traits hidden by an override
    /// description, and traits removed by an upgrade; then effect descriptions that read as traits,
    /// then upgrade trait text, then spawned-character status effects.
    /// </summary>
    string GenerateTraitAndStatusEffectText()
    {
        stringBuilder.Clear();

        bool haveOverrideDescription = overrideDescriptionKey.HasTranslation();

        // GetTraitStates returns a copy, so moving the corrupt trait to the front only reorders
        // this local list and not combinedTraits.
        List<CardTraitState> traitStates = GetTraitStates();

        //HACKHACK: Move corrupt trait to the front of the line if we have one
        for (int i = 0; i < traitStates.Count; ++i)
        {
            CardTraitState state = traitStates[i];
            if (state is CardTraitCorruptState)
            {
                traitStates.RemoveAt(i);
                traitStates.Insert(0, state);
                break;
            }
        }

        foreach (var traitState in traitStates)
        {
            // The corrupt trait is exempt because CollectBodyTraitUpgradeText skips corrupt
            // upgrades, so this loop is the only place its text can appear.
            if (IsUpgradeTrait(traitState.GetType(), cardModifiers) && traitState.GetType() != typeof(CardTraitCorruptState))
                continue;

            if (IsUpgradeTrait(traitState.GetType(), temporaryCardModifiers) && traitState.GetType() != typeof(CardTraitCorruptState))
                continue;

            if (haveOverrideDescription && traitState.HasMultiWordDesc())
                continue;

            // A trait counts as a temporary upgrade if it is one of the temporary traits or a
            // replacement state RefreshCombinedCardTraits created for a temporary upgrade.
            bool isTempUpgrade = temporaryCardModifiers.GetTemporaryTraits() != null && temporaryCardModifiers.GetTemporaryTraits().Contains(traitState);
            isTempUpgrade |= traitState.IsTemporaryReplacement();

            // The removed-trait check applies only to removable, non-temporary traits.
            if (!isTempUpgrade && traitState.GetTraitIsRemovable())
            {
                if (IsUpgradeRemovedTrait(traitState.GetType(), cardModifiers) || IsUpgradeRemovedTrait(traitState.GetType(), temporaryCardModifiers))
                    continue;
            }

            var traitText = traitState.GetCardText();

            if (traitState.HasMultiWordDesc())
                traitText = LocalizationUtil.ProcessGeneratedText(traitText);

            // Because && binds tighter than ||, this reads isTempUpgrade || (from temporary
            // upgrades and not from permanent ones); since other temporary-upgrade traits were
            // already skipped, the second part can only hold for the corrupt trait.
            if (isTempUpgrade || IsUpgradeTrait(traitState.GetType(), temporaryCardModifiers) && !IsUpgradeTrait(traitState.GetType(), cardModifiers))
                AppendCardTraitOrAbility(FormatTextAsUpgrade(traitText, true, true));
            else if (!string.IsNullOrWhiteSpace(traitText))
                AppendCardTraitOrAbility(traitText);
        }

        // Effects that describe themselves as a trait are appended like traits, after all trait
        // text.
        foreach (var cardEffectState in effects)
        {
            var traitDesc = cardEffectState.GetDescriptionAsTrait();
            if (traitDesc != null)
                AppendCardTraitOrAbility(traitDesc);
        }

        // Upgrade traits from both modifier sets go into one list so duplicates across permanent
        // and temporary upgrades collapse into a single entry; permanent entries come first and so
        // win when duplicates merge.
        combinedCollectedCardTraitTextInfos.Clear();
        CollectBodyTraitUpgradeText(cardModifiers, false, combinedCollectedCardTraitTextInfos);
        CollectBodyTraitUpgradeText(temporaryCardModifiers, true, combinedCollectedCardTraitTextInfos);
        SetupBodyTraitUpgradeText(combinedCollectedCardTraitTextInfos);
        SetupBodyStatusEffectsText(cardModifiers, temporaryCardModifiers);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// With an override description that has a translation, only character-spawn effect text is
    /// kept, and the override text is appended after it. Spawn effect text skips
    /// ProcessGeneratedText. Each merged card name gets its own line, and traitText goes last with
    /// no trailing newline.
    /// </summary>
    string GenerateCardEffectText(string traitText, SaveManager saveManager)
    {
        stringBuilder.Clear();

        bool haveOverrideDescription = overrideDescriptionKey.HasTranslation();

        foreach (var cardEffectState in effects)
        {
            bool isCharacterSpawnEffect = IsCharacterSpawnEffect(cardEffectState.GetCardEffect());

            if (haveOverrideDescription && !isCharacterSpawnEffect)
                continue;

            var cardEffectText = cardEffectState.GetCardText(relicManager).Trim();

            if (!isCharacterSpawnEffect)
                cardEffectText = LocalizationUtil.ProcessGeneratedText(cardEffectText);
            if (!string.IsNullOrEmpty(cardEffectText))
            {
                stringBuilder.Append(cardEffectText);
                stringBuilder.Append(Environment.NewLine);
            }
        }

        if (haveOverrideDescription)
        {
            stringBuilder.Append(overrideDescriptionKey.Localize(new CardEffectLocalizationContext(this, relicManager, saveManager)));
            stringBuilder.Append(Environment.NewLine);
        }

        if (GetCardStateModifiers().HasMergedCards())
            foreach (string mergedCardName in GetCardStateModifiers().GetMergeCardNames(saveManager))
            {
                var mergeString = string.Format("MergedSpell_CardEffect_Text".Localize(), mergedCardName);
                stringBuilder.Append(mergeString);
                stringBuilder.Append(Environment.NewLine);
            }

        stringBuilder.Append(traitText);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Permanent upgrade text comes before temporary upgrade text, followed by spell on-cast
    /// trigger upgrades.
    /// </summary>
    string GenerateUpgradeText(bool highlightEntireUpgrades = false)
    {
        stringBuilder.Clear();

        SetupBodyUpgradeText(cardModifiers, false, highlightEntireUpgrades);
        SetupBodyUpgradeText(temporaryCardModifiers, true, highlightEntireUpgrades);
        // highlightEntireUpgrades is passed as the highlight flag here, so on-cast upgrade text is
        // tagged only when it is true, and always with the permanent tag.
        SetupOnCastTriggerUpgradeText(highlightEntireUpgrades);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Only the base and merged triggers are rendered; triggers whose description key has no
    /// translation are left out.
    /// </summary>
    string GenerateTriggerText(bool ignoreOnCastTrigger = false)
    {
        stringBuilder.Clear();

        foreach (var trigger in triggers)
        {
            if (ignoreOnCastTrigger && GetCardType() == CardType.Spell && trigger.GetTrigger() == CardTriggerType.OnCast)
                continue;

            if (trigger.GetDescriptionKey().HasTranslation())
            {
                CardTriggerTypeMethods.GetLocalizedName(trigger.GetTrigger(), out string triggerName);
                stringBuilder.AppendFormat("TextFormat_Colon".Localize(), triggerName, trigger.GetDescriptionKey().Localize(new CardEffectLocalizationContext(trigger)));
                stringBuilder.Append(Environment.NewLine);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Refreshes the cached cardText that GetCardText returns when no trait effect text is
    /// requested.
    /// </summary>
    public void UpdateCardBodyText(SaveManager saveManager = null)
    {
        GenerateCardBodyText(out cardText, false, "", saveManager);
    }

    /// <summary>
    /// True only when the first spawn effect's character data reports itself as a champion.
    /// </summary>
    public bool IsChampionCard()
    {
        var spawnedChar = GetSpawnCharacterData();
        return spawnedChar != null && spawnedChar.IsChampion();
    }

    /// <summary>
    /// Based on the presence of a spawn-monster effect, whereas IsSpawnerCard checks cardType; the
    /// two can disagree if the data mixes them.
    /// </summary>
    public bool IsMonsterCard()
    {
        return GetSpawnCharacterData() != null;
    }


    #region Various Data Access Methods

    public string GetID()
    {
        return GetCardDataID();
    }

    public string GetCardDataID()
    {
        return cardDataID;
    }

    public string GetTitleKey()
    {
        return titleKey;
    }

    public string GetTitle()
    {
        return titleKey.Localize();
    }

    public string GetAssetName()
    {
        return assetName;
    }

    /// <summary>
    /// Used when we want to force the original cost without any temporary cost modifications
    /// </summary>
    /// <returns></returns>
    public int GetCostWithoutAnyModifications()
    {
        return cost;
    }

    public string GetOverrideDescriptionKey()
    {
        return overrideDescriptionKey;
    }

    public CardInitialKeyboardTarget GetInitialKeyboardTarget()
    {
        return initialKeyboardTarget;
    }
    
    /// <summary>
    /// Gets the cost without traits. Temporary upgrades still passed into Cost.
    /// </summary>
    /// <returns></returns>
    public int GetCostWithoutTraits()
    {
        // Unlike GetCost, this result is not clamped to CostFloor..CostCeiling.
        return CardStateModifiers.GetUpgradedStatValue(cost, CardStateModifiers.StatType.Cost, cardModifiers, temporaryCardModifiers);
    }

    /// <summary>
    /// Gets the cost modification for cards whose cost is XCost.
    /// </summary>
    /// <returns></returns>
    public int GetCardPlayedCostStatModifier()
    {
        return CardStateModifiers.GetUpgradedStatValue(cost, CardStateModifiers.StatType.XCost, cardModifiers, temporaryCardModifiers);
    }

    /// <summary>
    /// Calculates the total cost of the passed in action instance. Includes trait modifiers.
    /// </summary>
    /// <returns></returns>
    public int GetCost(CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager, RoomState roomState = null)
    {
        // The cost is folded through each combined trait in list order, then through permanent and
        // temporary cost upgrades, then the room modifier. Example: base 1, a -3 upgrade gives -2,
        // a room modifier of +1 gives -1, which the clamp raises to 0.
        int currentCost = cost;

        // Modify cost from each trait
        foreach (var traitState in GetTraitStates())
            currentCost = traitState.GetModifiedCost(currentCost, this, cardStats, monsterManager);

        // Modify cost from upgrades
        currentCost = CardStateModifiers.GetUpgradedStatValue(currentCost, CardStateModifiers.StatType.Cost, cardModifiers, temporaryCardModifiers);

        // Modify cost from room
        if (roomState != null)
        {
            int costModifier = roomState.GetRoomStateModifiedCost(this, cardStats, heroManager, monsterManager, null);
            // The room adjustment is applied to the unclamped value, so a negative intermediate
            // cost still offsets a positive room modifier.
            currentCost = Mathf.Clamp(currentCost + costModifier, CostFloor, CostCeiling);
        }
        
        return Mathf.Clamp(currentCost, CostFloor, CostCeiling);
    }

    /// <summary>
    /// Does the card act on remaining energy, expellend all energy when used
    /// </summary>
    /// <returns></returns>
    public bool IsConsumeRemainingEnergyCostType()
    {
        return costType == CardData.CostType.ConsumeRemainingEnergy;
    }

    public bool IsNonPlayableEnergyCostType()
    {
        return costType == CardData.CostType.NonPlayable;
    }
    
    /// <summary>
    /// Returns true if the amount of passed energy is sufficient to cover the cost of this instance.
    /// </summary>
    /// <param name="energy"></param>
    /// <returns></returns>
    public bool IsAffordable(int energy, CardStatistics cardStatistics, MonsterManager monsterManager, HeroManager heroManager, RoomState roomState)
    {
        // Consume-remaining-energy cards are affordable with any energy, including zero.
        if (IsConsumeRemainingEnergyCostType())
            return true;

        // Affordable when energy is at least the full cost: energy 2 with cost 2 passes, energy 1
        // with cost 2 fails.
        return !(energy < GetCost(cardStatistics, monsterManager, heroManager, roomState));
    }
    
    /// <summary>
    /// Called when the card was discarded from hand. Something similar may be needed if it goes to other piles. 
    /// </summary>
    public void OnCardDiscarded()
    {
        //if is card has any temporary upgrades that only last until the end of the turn , remove them.
        //uses the callback to upgradeState since these are in-battle only and we don't want them removed permanently
        for (int i = temporaryCardModifiers.GetCardUpgrades().Count - 1; i >= 0; i--)
        {
            // The loop walks from the end and re-reads the list each step, so removing an entry
            // does not shift entries not yet visited. The cached cardText is not regenerated here.
            CardUpgradeState upgradeState = temporaryCardModifiers.GetCardUpgrades()[i];
            if (upgradeState.GetRemoveOnDiscard())
                temporaryCardModifiers.RemoveUpgrade(upgradeState);
        }
    }
    
    /// <summary>
    /// Without includeCurrentTraitEffectText this returns the cached cardText; with it, the text is
    /// rendered fresh with the trait effect text appended to the effects section, and the cache is
    /// left unchanged.
    /// </summary>
    public string GetCardText(CardStatistics cardStatistics, SaveManager saveManager = null, bool includeCurrentTraitEffectText = false)
    {
        if (includeCurrentTraitEffectText)
        {
            string traitEffectText = GetCurrentTraitEffectText(cardStatistics, saveManager);
            GenerateCardBodyText(out string genText, false, traitEffectText, saveManager);
            return genText;
        }

        return cardText;
    }
    
    public string GetCardText(CardUpgradeState upgradeState)
    {
        // Renders fresh text without a SaveManager and does not update the cached cardText.
        GenerateCardBodyText(out string genText, false, "");
        return genText;
    }

    public bool GetTargetsRoom()
    {
        return targetsRoom;
    }

    public bool GetTargetless()
    {
        return targetless;
    }

    /// <summary>
    /// Only Setup sets targetless back from the data.
    /// </summary>
    public void SetTargetlessFromMutator()
    {
        targetless = true;
    }

    public List<CardTraitData> GetTraits()
    {
        // States whose GetCardTraitData is null are left out, so this list can be shorter than
        // GetNumTraits.
        var traitStates = GetTraitStates();
        List<CardTraitData> traitData = new List<CardTraitData>(traitStates.Count);
        foreach (CardTraitState traitState in traitStates)
        {
            var data = traitState.GetCardTraitData();
            if (data != null)
                traitData.Add(data);
        }
        return traitData;
    }

    public List<CardTraitState> GetTraitStates()
    {
        // Refreshes first so the copy reflects any pending replacements and temporary upgrade
        // traits; callers may reorder the returned list without affecting the card.
        RefreshCombinedCardTraits();

        return new List<CardTraitState>(combinedTraits);
    }

    public bool HasTrait(Type cardTraitType)
    {
        // Types not derived from CardTraitState, including CardTraitState itself, return false;
        // matching is by exact type, so subclasses of the requested type do not count.
        if (!cardTraitType.IsSubclassOf(typeof(CardTraitState)))
            return false;

        // Check the action's traits
        foreach (CardTraitState trait in GetTraitStates())
        {
            if (trait.GetType() == cardTraitType)
                return true;
        }

        return false;
    }

    public bool HasTemporaryTrait(Type cardTraitType)
    {
        if (!cardTraitType.IsSubclassOf(typeof(CardTraitState)))
            return false;

        // Check the action's traits
        foreach (CardTraitState trait in GetTemporaryCardStateModifiers().GetTemporaryTraits())
        {
            if (trait.GetType() == cardTraitType)
                return true;
        }

        return false;
    }

    public int GetMagicPowerMultiplierFromTraits()
    {
        // Product of every combined trait's multiplier: traits returning 2 and 3 give 6, and no
        // traits give 1.
        int multiplier = 1;
        var traitStates = GetTraitStates();
        foreach (CardTraitState traitState in traitStates)
        {
            multiplier *= traitState.GetMagicPowerMultiplier();
        }

        return multiplier;
    }

    public HandUI.DiscardEffect GetDiscardEffectWhenPlayed(RelicManager relicManager, Type suppressTraitOnDiscard)
    {
        // The first trait in combined order decides: an exhaust trait counts only if it will
        // exhaust on this play, and a self-purge trait always counts. The relicManager parameter
        // hides the field of the same name.
        foreach (var trait in GetTraitStates())
        {
            if (trait.GetType() == suppressTraitOnDiscard)
                continue;

            if (trait is CardTraitExhaustState exhaustState && exhaustState.WillExhaustOnNextPlay(this, relicManager))
                return HandUI.DiscardEffect.Exhausted;

            if (trait is CardTraitSelfPurge)
                return HandUI.DiscardEffect.Purged;
        }

        if (!IsMonsterCard())
            return HandUI.DiscardEffect.Default;

        return HandUI.DiscardEffect.PlayedMonster;
    }
    
    public void ConvertTraits(Type sourceTraitType, Type targetTraitType)
    {
        if(!sourceTraitType.IsSubclassOf(typeof(CardTraitState)) || !targetTraitType.IsSubclassOf(typeof(CardTraitState))) 
            return;

        // The replacement is stored on the permanent modifiers, so it also applies to traits added
        // later by upgrades.
        GetCardStateModifiers().AddTraitReplacement(sourceTraitType, targetTraitType);

        // Update the description.
       if(HasTrait(sourceTraitType))
       {
            // A forced refresh runs the replacement pass now regardless of dirty state; when the
            // source trait is absent the replacement waits for a later refresh.
            RefreshCombinedCardTraits(true);
            UpdateCardBodyText();
        }
    }

    public List<CardEffectData> GetEffects()
    {
        var effectState = GetEffectStates();
        List<CardEffectData> effectData = new List<CardEffectData>(effectState.Count);
        foreach (CardEffectState traitState in effectState)
        {
            // Merged effects are included, so the source data here can come from other cards.
            effectData.Add(traitState.GetSourceCardEffectData());
        }
        return effectData;
    }

    public List<CardEffectState> GetEffectStates()
    {
        // Returns the live list, not a copy; changes made by the caller affect the card.
        return effects;
    }

    void AddAllMergeEffects(SaveManager saveManager)
    {
        // Only the first merged effect that drops on a target character keeps that targeting;
        // later ones are switched to the last targeted characters. For merge effects A (drop
        // target), B (drop target) and C (room), A is added unchanged, the flag is then set, and B
        // is retargeted.
        bool hasModifiedTargeting = false;

        foreach (var mergeEffect in cardModifiers.GetMergeCardEffects(saveManager))
        {
            AddMergeEffect(mergeEffect, saveManager, hasModifiedTargeting);

            if(!hasModifiedTargeting && mergeEffect.GetTargetMode() == TargetMode.DropTargetCharacter)
            {
                hasModifiedTargeting = true;
            }
        }
    }

    void AddMergeEffect(CardEffectData effectData, SaveManager saveManager, bool changeTargeting)
    {
        var mergedEffectState = new CardEffectState();
        mergedEffectState.Setup(effectData, this, saveManager);
        // Every merged effect is told to ignore bosses when choosing targets.
        mergedEffectState.SetTargetIgnoreBosses(true);

        if (changeTargeting && mergedEffectState.GetTargetMode() == TargetMode.DropTargetCharacter)
        {
            mergedEffectState.SetTargetMode(TargetMode.LastTargetedCharacters);
        }

        effects.Add(mergedEffectState);
    }

    public string GetDebugName()
    {
        return GetAssetName();
    }

    public int GetNumEffects()
    {
        return effects.Count;
    }

    public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
    {
        // Indexes the live effects list directly; effectIdx must be within 0..GetNumEffects()-1.
        return effects[effectIdx];
    }

    public int GetNumTraits()
    {
        return GetTraitStates().Count;
    }

    public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
    {
        // Each call refreshes and copies the combined traits, so looping over indices repeats that
        // work per trait.
        return GetTraitStates()[traitIdx];
    }

    public float GetHealth()
    {
        // A card without a spawn effect starts at 0 health before HP upgrades are added.
        int baseHp = GetSpawnCharacterData()?.GetHealth() ?? 0;
        return CardStateModifiers.GetUpgradedStatValue(baseHp, CardStateModifiers.StatType.HP, cardModifiers, temporaryCardModifiers);
    }

    public int GetSize(bool ignoreTempUpgrade = false)
    {
        // Non-spawner cards report size 0; with ignoreTempUpgrade only permanent size upgrades are
        // applied.
        if (!IsSpawnerCard())
            return 0;
        
        int baseSize = GetSpawnCharacterData()?.GetSize() ?? 0;
        
        if( ignoreTempUpgrade )
            return CardStateModifiers.GetUpgradedStatValue(baseSize, CardStateModifiers.StatType.Size, cardModifiers);

        return CardStateModifiers.GetUpgradedStatValue(baseSize, CardStateModifiers.StatType.Size, cardModifiers, temporaryCardModifiers);
    }
    
    public int GetTotalAttackDamage()
    {
        int baseDamage = GetSpawnCharacterData()?.GetAttackDamage() ?? 0;
        return CardStateModifiers.GetUpgradedStatValue(baseDamage, CardStateModifiers.StatType.Damage, cardModifiers, temporaryCardModifiers);
    }

    public void UpdateDamageText()
    {
        // Non-spawner cards keep whatever damageText they had, which is null if none was ever
        // built.
        if (!IsSpawnerCard())
            return;

        int totalAttackDamage = GetTotalAttackDamage();
        // Strikes are 1 plus the stacks of the first multistrike status, adjusted by relics when a
        // relic manager is set. Damage 10 with 2 multistrike stacks gives a strike count of 3 and
        // selects the multistrike format with arguments 10 and 3.
        int strikeCount = 1;

        foreach (StatusEffectStackData status in GetStatusEffects())
        {
            if (status.statusId == "multistrike")
            {
                int count = status.count;
                if (relicManager != null)
                    count = relicManager.GetStatusEffectStacksModifiedByRelics(status);

                strikeCount += count;
                break;
            }
        }

        string damageTextKey = strikeCount > 1 ? DamageTextMultistrikeKey : DamageTextSinglestrikeKey;
        damageText = string.Format(damageTextKey.Localize(), totalAttackDamage, strikeCount);
    }

    public string GetDamageString()
    {
        return damageText;
    }

    public CardStateModifiers GetCardStateModifiers()
    {
        return cardModifiers;
    }

    public CardStateModifiers GetTemporaryCardStateModifiers()
    {
        return temporaryCardModifiers;
    }

    public int GetVisibleUpgradeCount()
    {
        // Counts upgrades that show an icon across both the permanent and the temporary modifier
        // sets.
        int retCount = 0;
        var cardStateModifiers = GetCardStateModifiers()?.GetCardUpgrades();
        foreach (var upgrade in cardStateModifiers)
        {
            if (upgrade.ShouldShowIcon())
                retCount++;
        }

        var temporaryCardStateModifiers = GetTemporaryCardStateModifiers()?.GetCardUpgrades();
        foreach (var upgrade in temporaryCardStateModifiers)
        {
            if(upgrade.ShouldShowIcon())
                retCount++;
        }

        return retCount;
    }

    public void ResetTemporaryCardModifiers(SaveManager saveManager)
    {
        // A new instance detaches anyone still holding the old temporary modifiers; the pile
        // override is cleared as well, then traits are refreshed and text re-rendered.
        temporaryCardModifiers = new CardStateModifiers();
        ClearRemoveFromStandByPileOverride();
        RefreshCombinedCardTraits();
        UpdateCardBodyText(saveManager);
    }

    public void ResetTemporaryCardModifierTraits(SaveManager saveManager)
    {
        // Only temporary traits are cleared; temporary upgrades stay in place.
        temporaryCardModifiers.ClearTemporaryTraits();
        RefreshCombinedCardTraits();
        UpdateCardBodyText(saveManager);
    }

    public Sprite GetSprite()
    {
        // A missing sprite is logged but null is still returned.
        if (sprite == null)
            Log.Warning(LogGroups.Gameplay, "Card missing card art sprite - " + GetTitle());

        return sprite;
    }

    public GameObject GetCardArtPrefabVariant()
    {
        return cardArtPrefabVariant;
    }

    //Called on PassTurn
    public void ResetTraits()
    {
        foreach (CardTraitState trait in GetTraitStates())
        {
            trait.OnTraitStateReset();
        }
    }

    //Called at round start
    public void ResetEffects()
    {
        foreach (CardTriggerEffectState trigger in triggers)
        {
            foreach (CardTriggerState triggerParam in trigger.GetTriggerEffectParams())
            {
                //Only reset single battle trigger effects - scenario effects will never reset.
                if (triggerParam.GetPersistenceMode() == PersistenceMode.SingleBattle)
                {
                    //Reset numeric skill effects that apply battle upgrade effects
                    List<CardEffectState> effectsToReplace = new List<CardEffectState>();

                    Type buffEffectType = triggerParam.GetBuffEffectType();
                    //Check if we are buffing an effect
                    if (triggerParam.GetCardTriggerEffect().GetType() != typeof(CardTriggerBuffEffect))
                    {
                        //If we aren't buffing an effect, then we are (hopefully) buffing a paramInt, so Reset param temp upgrades
                        cardModifiers.ResetScenarioModifiers();
                    }

                    // Walking backwards lets RemoveAt run without skipping entries; the
                    // replacements are collected and appended only after the scan.
                    for (var i = effects.Count-1; i >=0; i--)
                    {
                        CardEffectState effectState = effects[i];

                        if (effectState.GetCardEffect().GetType() == buffEffectType)
                        {
                            CardEffectState newState = new CardEffectState();
                            // The rebuilt state is set up without a SaveManager.
                            newState.Setup(effectState.GetSourceCardEffectData(), this);
                            effectsToReplace.Add(newState);
                            effects.RemoveAt(i);
                        }
                    }

                    foreach ( var state in effectsToReplace ) {
                        effects.Add(state);
                    }
                }
            }
        }
    }

    public override string ToString()
    {
        return GetTitle();
    }

    public CollectableRarity GetRarityType()
    {
        return rarityType;
    }

    public string GetLinkedClassID()
    {
        return linkedClassID;
    }

    public int GetUnlockLevel()
    {
        return unlockLevel;
    }

    public ClassCardStyle GetClassStyle()
    {
        return classStyle;
    }

    public string GetMasteryCardDataID()
    {
        return masteryCardDataID;
    }
    
    public List<CardData> GetSharedMasteryCards()
    {
        return sharedMasteryCards;
    }
    
    #endregion

    #region Various Trigger Access Methods

    public List<CardTriggerEffectState> GetTriggers()
    {
        // Returns a new list with base triggers first, then upgrade triggers.
        List<CardTriggerEffectState> allTriggers = new List<CardTriggerEffectState>(triggers);

        allTriggers.AddRange(upgradeTriggers);

        return allTriggers;
    }
    public List<CardTriggerEffectData> GetCardTriggers()
    {
        List<CardTriggerEffectData> cardTriggerEffectData = new List<CardTriggerEffectData>();
        foreach ( var state in GetTriggers()) {
            cardTriggerEffectData.Add(state.GetCardTriggerEffectData());   
        }
        return cardTriggerEffectData;
    }

    public List<CharacterTriggerData> GetEffectTriggers()
    {
        return effectTriggers;
    }

    /// <summary>
    /// Yields base triggers and then upgrade triggers in the same order as GetTriggers without
    /// copying them into a list.
    /// </summary>
    public IEnumerator<CardTriggerEffectState> GetTriggersEnumerator()
    {
        foreach (var cardTrigger in triggers)
        {
            yield return cardTrigger;
        }

        foreach (var cardTriggerUpgrade in upgradeTriggers)
        {
            yield return cardTriggerUpgrade;
        }
    }

    public bool HasTriggerType(CardTriggerType triggerType)
    {
        var triggerEnumerator = GetTriggersEnumerator();
        while (triggerEnumerator.MoveNext())
        {
            if(triggerEnumerator.Current.GetTrigger() == triggerType)
                return true;
        }

        return false;
    }

    public CardType GetCardType()
    {
        return cardType;
    }

    #endregion

    public CardTargetMode GetCardTargetMode()
    {
        // A card with no effects reports Other.
        CardTargetMode cardTargetMode = CardTargetMode.Other;

        List<CardEffectData> effectData = GetEffects();
        if (effectData != null && effectData.Count > 0)
        {
            // Right now we assume all effects have the same target mode
            TargetMode effectTarget = effectData[0].GetTargetMode();
            cardTargetMode = effectTarget.GetCardTargetMode();
        }

        return cardTargetMode;
    }

    /// <summary>
    /// Any exhaust trait among the combined traits makes the card undrawable. When self-purge is
    /// also present, RefreshCombinedCardTraits has already turned every exhaust state into a dummy,
    /// so such a card reports drawable.
    /// </summary>
    public bool CanBeDrawn()
    {
        bool isDrawable = true;

        foreach (CardTraitState traitState in GetTraitStates())
        {
            if (traitState is CardTraitExhaustState)
            {
                isDrawable = false;
                break;
            }
        }

        return isDrawable;
    }

    public bool IgnoreDrawCount()
    {
        foreach ( var traitState in GetTraitStates())
        {
            if ( traitState.IgnoreDraw() )
            {
                return true;
            }
        }
        return false;
    }

    public void IncrementPlayCount()
    {
        scenarioPlayCount++;
    }

    public void ResetPlayCount()
    {
        scenarioPlayCount = 0;
    }

    public int GetCurrentScenarioPlayCount()
    {
        return scenarioPlayCount;
    }

    public Team.Type GetTargetedTeamType()
    {
        // Monsters is always included; Heroes is added when any effect's target mask has the
        // Heroes bit, so an effect targeting only heroes yields Monsters | Heroes.
        var retType = Team.Type.Monsters;
        foreach (var cardEffectState in effects)
        {
            var teamType = cardEffectState.GetTargetTeamType();

            bool hasHeroMask = (teamType & Team.Type.Heroes) != 0;

            if (hasHeroMask)
            {
                retType |= Team.Type.Heroes;
            }
        }

        return retType;
    }

    public bool IsSpawnerCard()
    {
        return cardType == CardType.Monster;
    }

    public TargetHighlightType GetTargetHighlightType()
    {
        TargetHighlightType targetType = TargetHighlightType.Room;

        var cardType = GetCardType();
        bool isTargetingRoom = TargetHelper.IsCardDropTargetRoom(this);

        bool isSpawner = IsSpawnerCard();
        // Spawner cards always get the monster spawn area, even when they would target the room;
        // otherwise the result follows whether the card drops onto a room.
        if (isSpawner)
            targetType = TargetHighlightType.MonsterSpawnArea;
        else if (!isTargetingRoom)
            targetType = TargetHighlightType.Character;
        else if (isTargetingRoom)
            targetType = TargetHighlightType.Room;

        return targetType;
    }

    public bool DoesAnyEffectTarget(TargetMode testTargetMode)
    {
        foreach (CardEffectState effect in effects)
        {
            if (effect.GetTargetMode() == testTargetMode)
                return true;
        }

        return false;
    }

    public string GetCurrentTraitEffectText(CardStatistics cardStatistics, SaveManager saveManager)
    {
        // Sacrifice cards get no trait effect text at all.
        if (IsSacrificeCard)
            return string.Empty;

        StringBuilder traitEffectText = new StringBuilder();

        foreach (CardTraitState trait in GetTraitStates())
        {
            var rawTraitEffetText = trait.GetCurrentEffectText(cardStatistics, saveManager, relicManager);
            if (string.IsNullOrEmpty(rawTraitEffetText))
                continue;

            traitEffectText.Append(rawTraitEffetText);
            // Each non-empty trait text is followed by a space, so the result ends with one;
            // GenerateCardBodyText trims its sections before joining.
            traitEffectText.Append(" ");
        }

        return traitEffectText.ToString();
    }

    public void GetCardTypeCardText(out string outCardText)
    {
        stringBuilder.Clear();

        // For non-monster cards the shared static builder is replaced by a new builder holding the
        // card type text, and later text generation continues on that new instance; monster cards
        // append the localized subtypes of the first spawn-monster effect's character into the
        // shared builder.
        if (cardType != CardType.Monster)
        {
            stringBuilder = new StringBuilder(cardType.GetCardText());
        }
        else
        {
            foreach (CardEffectState effect in effects)
            {
                ICardEffect cardEffect = effect.GetCardEffect();
                if (cardEffect is CardEffectSpawnMonster spawnMonsterEffect)
                {
                    CharacterData.GetLocalizedSubtypes(effect.GetParamCharacterData().GetSubtypes(), stringBuilder);
                    break;
                }
            }
        }

        outCardText = stringBuilder.ToString();
    }

    public CharacterData GetSpawnCharacterData()
    {
        // Returns the character of the first spawn-monster effect, or null when no effect spawns
        // one.
        if (effects != null)
        {
            foreach (CardEffectState effect in effects)
            {
                if (IsCharacterSpawnEffect(effect.GetCardEffect()))
                    return effect.GetParamCharacterData();
            }
        }

        return null;
    }

    public CoreSoundEffectData GetCoreSoundEffectData()
    {
        return soundEffectData;
    }

    public List<string> GetCardLoreTooltipKeys()
    {
        return cardLoreTooltipKeys;
    }

    /// <summary>
    /// Only the art prefab is fetched again; sprite and sound data stay as they were.
    /// </summary>
    public void RefetchAssets(CardData cardData)
    {
        if(cardData != null)
        {
            cardData.GetCardArtPrefabVariant(out cardArtPrefabVariant);
        }
    }

    /// <summary>
    /// Traits and triggers of the upgrade are added before the damage and heal bonuses are scaled,
    /// so a multiplier trait added by this same upgrade already applies: with a multiplier of 2, a
    /// +3 damage upgrade is stored as +6. The passed upgradeState itself is changed. Upgrades it
    /// replaces are removed after it is added, and the body text is re-rendered last.
    /// </summary>
    public void Upgrade(CardUpgradeState upgradeState, SaveManager saveManager, bool ignoreUpgradeAnimation = false)
    {
        Log.Verbose(LogGroups.Gameplay, "Card upgrade " + upgradeState.GetAssetName() + " for " + GetAssetName());

        if (!ignoreUpgradeAnimation)
        {
            CardAnimator.CardUpgradeAnimationInfo cardUpgradeInfo = new CardAnimator.CardUpgradeAnimationInfo(this, upgradeState, CardPile.None, CardPile.None, 1, 1);
            CardAnimator.DoAddRecentCardUpgrade.Dispatch(cardUpgradeInfo);
        }

        SetupTraitUpgrades(upgradeState);
        SetupTriggers(upgradeState.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);

        CardStateModifiers modifiers = GetCardStateModifiers();
        if (modifiers != null)
        {
            upgradeState.SetAttackDamage(upgradeState.GetAttackDamage() * this.GetMagicPowerMultiplierFromTraits());
            upgradeState.SetAdditionalHeal(upgradeState.GetAdditionalHeal() * this.GetMagicPowerMultiplierFromTraits());

            modifiers.AddUpgrade(upgradeState);
            // Damage text is rebuilt only when the modifiers report modified damage.
            if (modifiers.HasModifiedDamage())
                UpdateDamageText();

            RemoveRelevantUpgrades(upgradeState, modifiers);
            UpdateCardBodyText();
        }
    }
    
    /// <summary>
    /// For each removal entry, the first upgrade whose asset name equals the entry's asset key is
    /// removed together with its triggers in upgradeTriggers; entries with no match are ignored.
    /// The break also stops enumeration right after the list changed.
    /// </summary>
    public void RemoveRelevantUpgrades(CardUpgradeState upgradeState, CardStateModifiers modifiers)
    {
        if ( upgradeState.GetUpgradesToRemove().Count > 0 )
        {
            foreach ( var removeParams in upgradeState.GetUpgradesToRemove() )
            {
                //Find upgrade in modifiers instance
                foreach ( var upgmod in modifiers.GetCardUpgrades() )
                {
                    if ( upgmod.GetAssetName() == removeParams.GetAssetKey() )
                    {
                        RemoveTriggers( upgmod.GetCardTriggerUpgrades() , upgradeTriggers);
                        modifiers.RemoveUpgrade(upgmod);
                        break;
                    } 
                }
            }
        }
    }

    /// <summary>
    /// Removes, from the permanent modifiers only, every upgrade whose id the tree lists as earlier
    /// than upgradeState; it walks backwards so removals do not shift unvisited entries. Triggers
    /// and body text are not updated here.
    /// </summary>
    public void RemoveEarlierTreeUpgrades(CardUpgradeState upgradeState, CardUpgradeTreeData upgradeTree)
    {
        var modifiers = GetCardStateModifiers();
        if (modifiers != null)
        {
            var cardUpgrades = modifiers.GetCardUpgrades();
            var previousUpgradeIDs = upgradeTree.GetIdsOfPreviousUpgrades(upgradeState);
            for (int i = cardUpgrades.Count - 1; i >= 0; i--)
            {
                string upgradeId = cardUpgrades[i].GetCardUpgradeDataId();
                if (previousUpgradeIDs.Contains(upgradeId))
                {
                    modifiers.RemoveUpgrade(cardUpgrades[i]);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same id lookup as RemoveEarlierTreeUpgrades but folds each earlier upgrade into
    /// upgradeState and leaves it in the modifiers.
    /// </summary>
    public void MergeEarlierTreeUpgrades(CardUpgradeState upgradeState, CardUpgradeTreeData upgradeTree)
    {
        var modifiers = GetCardStateModifiers();
        if (modifiers != null)
        {
            var cardUpgrades = modifiers.GetCardUpgrades();
            var previousUpgradeIDs = upgradeTree.GetIdsOfPreviousUpgrades(upgradeState);
            for (int i = cardUpgrades.Count - 1; i >= 0; i--)
            {
                string upgradeId = cardUpgrades[i].GetCardUpgradeDataId();
                if (previousUpgradeIDs.Contains(upgradeId))
                {
                    upgradeState.MergePreviousUpgrade(cardUpgrades[i]);
                }
            }
        }
    }

    /// <summary>
    /// A trait type not yet on the card is added; one already present with ParamInt stack mode has
    /// its param raised by exactly 1 on every matching state (a param of 2 becomes 3), whatever the
    /// upgrade's own value; other stack modes are ignored. Named removals follow through
    /// RemoveTrait, and the combined traits are refreshed at the end.
    /// </summary>
    void SetupTraitUpgrades(CardUpgradeState upgradeState)
    {
        foreach (CardTraitData traitDataUpgrade in upgradeState.GetTraitDataUpgrades())
        {
            // HasTrait checks the combined traits, so a temporary trait of the same type counts as
            // present and blocks adding it.
            if (!this.HasTrait(TypeNameCache.GetType(traitDataUpgrade.GetTraitStateName())))
            {
                AddTrait(traitDataUpgrade);
            }
            else if (traitDataUpgrade.GetStackMode() == CardTraitData.StackMode.ParamInt)
            {
                //Add additional intParams for existing trait
                foreach (CardTraitState traitState in GetTraitStates())
                {
                    if (traitState.GetTraitStateName() == traitDataUpgrade.GetTraitStateName())
                    {
                        int currentParam = traitState.GetParamInt();

                        traitState.SetParamInt(currentParam + 1);
                    }
                }
            }
        }

        foreach (var removeTrait in upgradeState.GetRemoveTraitUpgrades())
        {
            if (this.HasTrait(TypeNameCache.GetType(removeTrait)))
            {
                RemoveTrait(removeTrait);
            }
        }
        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// Creates one new trigger state per data entry and appends it, so the same data given twice
    /// produces two states.
    /// </summary>
    void SetupTriggers(List<CardTriggerEffectData> triggersData, List<CardTriggerEffectState> triggersList, SaveManager saveManager = null)
    {
        foreach (CardTriggerEffectData triggerUpgradeEffectData in triggersData)
        {
            CardTriggerEffectState cardTriggerEffectState = new CardTriggerEffectState();
            cardTriggerEffectState.Setup(triggerUpgradeEffectData, this, saveManager);
            triggersList.Add(cardTriggerEffectState);
        }
    }

    /// <summary>
    /// Removes every state built from each given data entry, not just the first; matches are
    /// gathered before removal so the list is not changed while it is being enumerated.
    /// </summary>
    private void RemoveTriggers(List<CardTriggerEffectData> triggersData, List<CardTriggerEffectState> triggersList)
    {
        foreach (CardTriggerEffectData triggerUpgradeEffectData in triggersData)
        {
            var removeStates = new List<CardTriggerEffectState>();
            
            foreach(var effectState in triggersList)
            {
                if (effectState.IsTriggerData(triggerUpgradeEffectData))
                {
                    removeStates.Add(effectState);
                }
            }

            foreach(var removeState in removeStates)
            {
                triggersList.Remove(removeState);
            }
        }
    }
    
    //All upgrades already applied from triggers set up action, we don't need to worry about those. We just need to apply the traits upgrades, which get applied instantly
    void SetupCardModifierUpgrades(CardStateModifiers cardStateModifiers, CardData cardData = null, bool setupStartingUpgrade = false, SaveManager saveManager = null)
    {
        foreach (CardUpgradeState upgrade in cardStateModifiers.GetCardUpgrades())
        {
            SetupTraitUpgrades(upgrade);
            SetupTriggers(upgrade.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
        }

        if (setupStartingUpgrade)
        {
            foreach (CardUpgradeData upgradeData in cardData.GetUpgradeData())
            {
                CardUpgradeState upgradeState = new CardUpgradeState();
                upgradeState.Setup(upgradeData);
                Upgrade(upgradeState, saveManager, true);
            }
        }
    }

    void SetupTraits(CardData cardData, SaveManager saveManager)
    {
        // Data traits are added in their data order, then merged traits that are not already
        // present by name.
        List<CardTraitData> traits = cardData.GetTraits();

        for (int i = 0; i < traits.Count; i++)
        {
            var traitData = traits[i];
            AddTrait(traitData);
        }

        foreach (var mergedTrait in cardModifiers.GetMergeCardTraits(saveManager))
        {
            AddMergedTrait(mergedTrait);
        }
        
        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// The trait class is created by reflection from the name in the data, so it must resolve
    /// through TypeNameCache to a CardTraitState subclass with a parameterless constructor;
    /// otherwise creation or the cast throws.
    /// </summary>
    CardTraitState GetNewCardTraitState(CardTraitData traitData, bool isTempReplacement = false)
    {
        CardTraitState state = (CardTraitState)Activator.CreateInstance(TypeNameCache.GetType(traitData.GetTraitStateName()));
        state.Setup(traitData, this, isTempReplacement);
        return state;
    }

    void SetupEffects(CardData cardData, SaveManager saveManager)
    {
        // This local hides the field; the new states go into this.effects, followed by merged card
        // effects.
        List<CardEffectData> effects = cardData.GetEffects();

        for (int i = 0; i < effects.Count; i++)
        {
            CardEffectState cardEffectState = new CardEffectState();
            cardEffectState.Setup(effects[i], this, saveManager);
            this.effects.Add(cardEffectState);
        }

        AddAllMergeEffects(saveManager);
    }

    /// <summary>
    /// Merge effects and triggers are read from this card's cardModifiers, while merge traits come
    /// from the given modifiers.
    /// </summary>
    void SetupMergeCards(CardStateModifiers cardStateModifiers, SaveManager saveManager)
    {
        AddAllMergeEffects(saveManager);

        foreach (var mergedTrait in cardStateModifiers.GetMergeCardTraits(saveManager))
        {
            AddMergedTrait(mergedTrait);
        }

        foreach (var mergedTrigger in cardModifiers.GetMergeCardTriggers(saveManager))
        {
            var newTriggerState = new CardTriggerEffectState();
            newTriggerState.Setup(mergedTrigger, this, saveManager);
            triggers.Add(newTriggerState);
        }
        RefreshCombinedCardTraits();
    }

#region Trait/Status/Upgrade Text Generation
    
    /// <summary>
    /// Wraps the text with the localized period format and puts the localized separator before it
    /// unless the shared builder is still empty, which is why each section clears the builder
    /// before its first item.
    /// </summary>
    void AppendCardTraitOrAbility(string traitOrAbilityText)
    {
        string formattedText = string.Format("TextFormat_Period".Localize(), traitOrAbilityText);
        if (stringBuilder.Length > 0)
        {
            stringBuilder.Append("TextFormat_SpaceBetweenItems".Localize());
        }

        stringBuilder.Append(formattedText);
    }

    /// <summary>
    /// One pending upgrade trait line: a trait state built only for its text, the upgrade that
    /// supplied it, whether it came from temporary modifiers, and whether it was folded into an
    /// earlier entry.
    /// </summary>
    class CardTraitTextInfo
    {
        public CardTraitState cardTraitState;
        public CardUpgradeState cardUpgradeState;
        public bool fromTempModifier;
        public bool isDup;

        public CardTraitTextInfo(CardTraitState setCardTraitState, CardUpgradeState setCardUpgradeState, bool setFromTempModifier, bool setIsDup)
        {
            cardTraitState = setCardTraitState;
            cardUpgradeState = setCardUpgradeState;
            fromTempModifier = setFromTempModifier;
            isDup = setIsDup;
        }
    }

    /// <summary>
    /// For each trait upgrade: corrupt traits are skipped, the type is mapped through the permanent
    /// trait replacements, upgrades whose replacement type the card already has are skipped, as are
    /// traits the same upgrade also removes and, for permanent modifiers, types removed by any
    /// upgrade. A throwaway trait state is then built only to read its text, and entries with empty
    /// text are dropped.
    /// </summary>
    void CollectBodyTraitUpgradeText(CardStateModifiers modifiers, bool areTempModifiers, List<CardTraitTextInfo> collectedCardTraitTextInfos)
    {
        if(modifiers == null)
            return;

        var cardUpgradeStates = modifiers.GetCardUpgrades();
        if (cardUpgradeStates == null)
            return; 

        foreach (var cardUpgradeState in cardUpgradeStates)
        {
            foreach (var traitDataUpgrade in cardUpgradeState.GetTraitDataUpgrades())
            {
                var traitType = TypeNameCache.GetType(traitDataUpgrade.GetTraitStateName());
                if (traitType == typeof(CardTraitCorruptState))
                    continue;

                var replaceTraitType = TypeNameCache.GetType(traitDataUpgrade.GetTraitStateName());
                foreach (var traitReplacement in cardModifiers.GetTraitReplacements())
                {
                    var oldTrait = traitReplacement.oldTrait;
                    var newTrait = traitReplacement.newTrait;

                    if (traitDataUpgrade.GetTraitStateName() == oldTrait)
                    {
                        replaceTraitType = TypeNameCache.GetType(newTrait);
                        break;
                    }
                }

                
                if (replaceTraitType == traitType && areTempModifiers)
                {
                    foreach (var traitReplacement in GetCardStateModifiers().GetTraitReplacements())
                    {
                        var oldTrait = traitReplacement.oldTrait;
                        var newTrait = traitReplacement.newTrait;

                        if (traitDataUpgrade.GetTraitStateName() == oldTrait)
                        {
                            replaceTraitType = TypeNameCache.GetType(newTrait);
                            break;
                        }
                    }
                }
                

                // When the replacement type is already on the card, the trait text pass renders
                // it, so it is not collected again here.
                if (replaceTraitType != traitType && HasTrait(replaceTraitType))
                    continue;

                traitType = replaceTraitType;

                if (cardUpgradeState.GetRemoveTraitUpgrades().Contains(traitDataUpgrade.GetTraitStateName()))
                    continue;

                if (!areTempModifiers && (IsUpgradeRemovedTrait(traitType, cardModifiers) || IsUpgradeRemovedTrait(traitType, temporaryCardModifiers)))
                    continue;
                
                var cardTraitState = (CardTraitState)Activator.CreateInstance(traitType);
                cardTraitState.Setup(traitDataUpgrade, this);

                if (string.IsNullOrEmpty(cardTraitState.GetCardText()))
                    continue;

                collectedCardTraitTextInfos.Add(new CardTraitTextInfo(cardTraitState, cardUpgradeState, areTempModifiers, false));
            }
        }
    }

    /// <summary>
    /// Entries are merged by trait state name: the first entry of each name marks every later one
    /// as a duplicate and, in ParamInt stack mode, raises its param by one per duplicate, so three
    /// entries starting at param 1 render once with param 3. Highlighting then follows the first
    /// entry's upgrade and temporary flags.
    /// </summary>
    void SetupBodyTraitUpgradeText(List<CardTraitTextInfo> collectedCardTraitTextInfos)
    {
        //Find the dups and remove them from the collectedCardTraitTextInfos list and increment the param of the first dup found 
        for(int i = 0; i < collectedCardTraitTextInfos.Count; ++i)
        {
            if(collectedCardTraitTextInfos[i].isDup)
                continue;

            var cardTraitState = collectedCardTraitTextInfos[i].cardTraitState;

            for(int j = 0; j < collectedCardTraitTextInfos.Count; ++j)
            {
                if(collectedCardTraitTextInfos[j].isDup)
                    continue;

                var dupTraitState = collectedCardTraitTextInfos[j].cardTraitState;

                if(i != j && cardTraitState.GetTraitStateName() == dupTraitState.GetTraitStateName())
                {
                    if( cardTraitState.GetStackMode() == CardTraitData.StackMode.ParamInt)
                    {
                        int currentParam = cardTraitState.GetParamInt();

                        cardTraitState.SetParamInt(currentParam + 1);
                    }

                    collectedCardTraitTextInfos[j].isDup = true;
                }
            }
        }
        
        //Generate text for the non-dups
        foreach (var collectedCardTrait in collectedCardTraitTextInfos)
        {
            if(collectedCardTrait.isDup)
                continue;

            bool useUpgradeHighlightTextTags = collectedCardTrait.cardUpgradeState != null ? collectedCardTrait.cardUpgradeState.GetUseUpgradeHighlightTextTags() : false;

            AppendCardTraitOrAbility(FormatTextAsUpgrade(collectedCardTrait.cardTraitState.GetCardText(), collectedCardTrait.fromTempModifier, useUpgradeHighlightTextTags));
        }
    }

    /// <summary>
    /// The first upgrade that carries the status decides whether highlight tags are used.
    /// </summary>
    bool CheckStatusEffectInModifiers(StatusEffectStackData checkStatus, CardStateModifiers stateModifiers, out bool useUpgradeHighlightTextTags)
    {
        foreach (CardUpgradeState cardUpgrade in stateModifiers.GetCardUpgrades())
        {
            if (cardUpgrade.HasStatusEffect(checkStatus.statusId))
            {
                useUpgradeHighlightTextTags = cardUpgrade.GetUseUpgradeHighlightTextTags();
                return true;
            }
        }
        useUpgradeHighlightTextTags = false;
        return false;
    }

    /// <summary>
    /// Only spawner cards list status effects. A status found in permanent upgrades is rendered as
    /// permanent even if temporary upgrades also carry it; a status from neither is shown plainly
    /// unless relics change its stack count, which shows it with temporary highlighting when stack
    /// counts are visible.
    /// </summary>
    void SetupBodyStatusEffectsText(CardStateModifiers modifiers, CardStateModifiers temporaryModifiers)
    {
        if (!IsSpawnerCard())
            return;

        foreach (StatusEffectStackData status in GetStatusEffects())
        {
            if (CheckStatusEffectInModifiers(status, modifiers, out var useUpgradeHighlightTextTags))
            {
                SetStatusEffectsUpgradeText(status, false, useUpgradeHighlightTextTags);
            }
            else if(CheckStatusEffectInModifiers(status, temporaryModifiers, out var useTempUpgradeHighlightTextTags))
            {
                SetStatusEffectsUpgradeText(status, true, useTempUpgradeHighlightTextTags);
            }
            else
            {
                bool showStackCount = true;
                // Without a StatusEffectManager instance the stack count is shown.
                if (StatusEffectManager.Instance != null)
                {
                    showStackCount = StatusEffectManager.Instance.GetStatusEffectDataById(status.statusId).ShowStackCount();
                }

                int count = status.count;
                bool wasModified = false;
                if (relicManager != null)
                {
                    count = relicManager.GetStatusEffectStacksModifiedByRelics(status);
                    if (count != status.count)
                    {
                        wasModified = true;
                    }
                }

                if (wasModified && showStackCount)
                {
                    AppendCardTraitOrAbility(FormatTextAsUpgrade(StatusEffectManager.GetLocalizedName(status.statusId, count, true, showStackCount, true), true, true));
                }
                else
                {
                    AppendCardTraitOrAbility(StatusEffectManager.GetLocalizedName(status.statusId, count, true, showStackCount, true));
                }
            }
        }
    }

    /// <summary>
    /// A relic-modified stack count overrides the caller's flags and forces temporary highlighting.
    /// </summary>
    void SetStatusEffectsUpgradeText(StatusEffectStackData status, bool areTempModifiers, bool useUpgradeHighlightTextTags)
    {
        bool showStackCount = true;
        if (StatusEffectManager.Instance != null)
        {
            showStackCount = StatusEffectManager.Instance.GetStatusEffectDataById(status.statusId).ShowStackCount();
        }

        int count = status.count;
        if (relicManager != null)
        {
            count = relicManager.GetStatusEffectStacksModifiedByRelics(status);
            if (count != status.count)
            {
                areTempModifiers = true;
                useUpgradeHighlightTextTags = true;
            }
        }

        AppendCardTraitOrAbility(FormatTextAsUpgrade(StatusEffectManager.GetLocalizedName(status.statusId, count, true, showStackCount, true), areTempModifiers, useUpgradeHighlightTextTags));
    }

    /// <summary>
    /// For spawner cards, the spawned character's starting statuses are merged with permanent
    /// upgrades and then temporary ones into new lists; non-spawner cards get null, so callers
    /// check IsSpawnerCard first, and a spawner card needs a spawn effect or this throws.
    /// </summary>
    public List<StatusEffectStackData> GetStatusEffects()
    {
        if (IsSpawnerCard())
        {
            List<StatusEffectStackData> charStartingStatusEffects = new List<StatusEffectStackData>(GetSpawnCharacterData().GetStartingStatusEffects());
            List<CardUpgradeState> cardUpgrades = GetCardStateModifiers().GetCardUpgrades();
            List<StatusEffectStackData> mergedStatusEffectUpgrades = StatusEffectHelper.MergeStatusEffectDatas(charStartingStatusEffects, cardUpgrades);
            List<CardUpgradeState> temporaryCardUpgrades = GetTemporaryCardStateModifiers().GetCardUpgrades();
            List<StatusEffectStackData> mergedTemporaryStatusEffectUpgrades = StatusEffectHelper.MergeStatusEffectDatas(mergedStatusEffectUpgrades, temporaryCardUpgrades);
            return mergedTemporaryStatusEffectUpgrades;
        }

        return null;
    }

    /// <summary>
    /// Returns the unmodified count of the first matching status, or 0 when absent; relic changes
    /// are not applied, and the card must be a spawner since GetStatusEffects returns null
    /// otherwise.
    /// </summary>
    int GetStatusEffectCount(string statusId)
    {
        foreach (var status in GetStatusEffects())
        {
            if (status.statusId == statusId)
            {
                return status.count;
            }
        }
        return 0;
    }

    public void SetRemoveFromStandByPileOverride(CardPile setOverride)
    {
        useRemoveFromStandByPileOverride = true;
        removeFromStandByPileOverride = setOverride;
    }

    /// <summary>
    /// The out value is meaningful only when the method returns true; after a clear it is
    /// CardPile.None.
    /// </summary>
    public bool GetRemoveFromStandByPileOverride(out CardPile getOverride)
    {
        getOverride = removeFromStandByPileOverride;
        return useRemoveFromStandByPileOverride;
    }

    public void ClearRemoveFromStandByPileOverride()
    {
        removeFromStandByPileOverride = CardPile.None;
        useRemoveFromStandByPileOverride = false;
    }

    /// <summary>
    /// Per upgrade, character trigger text and room modifier text are skipped for unit synthesis
    /// upgrades, while card trigger text is always considered.
    /// </summary>
    void SetupBodyUpgradeText(CardStateModifiers modifiers, bool areTempModifiers, bool highlightEntireUpgrade)
    {
        if (modifiers == null)
            return;

        foreach (CardUpgradeState upgradeState in modifiers.GetCardUpgrades())
        {
            bool useUpgradeHighlightTextTags = upgradeState.GetUseUpgradeHighlightTextTags();

            if (!upgradeState.IsUnitSynthesisUpgrade())
            {
                List<CharacterTriggerData> triggerUpgrades = upgradeState.GetTriggerUpgrades();
                // This query is lazy and is enumerated again for each trigger upgrade in the text
                // loop.
                IEnumerable<CharacterTriggerData> removedTriggers = upgradeState.GetUpgradesToRemove().SelectMany(u => u.GetTriggerUpgrades());
                SetupCharacterTriggerBodyUpgradeText(triggerUpgrades, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade, removedTriggers);
            }

            List<CardTriggerEffectData> cardTriggerUpgrades = upgradeState.GetCardTriggerUpgrades();
            SetupCardTriggerBodyUpgradeText(cardTriggerUpgrades, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade);
            
            if (!upgradeState.IsUnitSynthesisUpgrade())
            {
                List<RoomModifierData> roomModifierUpgrades = upgradeState.GetRoomModifierUpgrades();
                SetupRoomModifierBodyUpgradeText(roomModifierUpgrades, areTempModifiers, useUpgradeHighlightTextTags);
            }
        }
    }

    /// <summary>
    /// When a trigger description starts with the description of a same-trigger upgrade being
    /// removed, that prefix length is recorded, with the last match winning. With a removed "Gain 2
    /// armor" (12 characters) and a new "Gain 2 armor and 1 rage", the index is 12, so with
    /// whole-upgrade highlighting only " and 1 rage" is tagged. Triggers without a translated
    /// description are skipped.
    /// </summary>
    void SetupCharacterTriggerBodyUpgradeText(List<CharacterTriggerData> triggerUpgrades, bool areTempModifiers, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade, IEnumerable<CharacterTriggerData> removedTriggers)
    {
        foreach (CharacterTriggerData triggerData in triggerUpgrades)
        {
            if (triggerData.GetDescriptionKey().HasTranslation())
            {
                string triggerName = CharacterTriggerData.GetKeywordText(triggerData.GetTrigger());
                string description = triggerData.GetDescriptionKey().Localize(new CardEffectLocalizationContext(triggerData, relicManager));
                int newContentIndex = 0;
                foreach (CharacterTriggerData upgradeRemoved in removedTriggers)
                {
                    if (upgradeRemoved.GetTrigger() == triggerData.GetTrigger())
                    {
                        string descriptionRemoved = upgradeRemoved.GetDescriptionKey().Localize(new CardEffectLocalizationContext(upgradeRemoved, relicManager));
                        if (description.StartsWith(descriptionRemoved))
                        {
                            newContentIndex = descriptionRemoved.Length;
                        }
                    }
                }
                AppendTriggerTextAsUpgrade(triggerName, description, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade, newContentIndex);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    void SetupCardTriggerBodyUpgradeText(List<CardTriggerEffectData> triggerUpgrades, bool areTempModifiers, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade)
    {
        foreach (CardTriggerEffectData triggerData in triggerUpgrades)
        {
            string triggerName = string.Empty;
            CardTriggerTypeMethods.GetLocalizedName(triggerData.GetTrigger(), out triggerName);

            string descriptionKey = triggerData.GetDescriptionKey();

            // Unlike character trigger upgrades, a missing translation still produces a line,
            // using the placeholder text.
            string description = descriptionKey.HasTranslation() ? descriptionKey.Localize(new CardEffectLocalizationContext(triggerData, relicManager)) : "NO DESCRIPTION PROVIDED";

            // On-cast triggers of spell cards are skipped here. SetupOnCastTriggerUpgradeText
            // prints them without a trigger name.
            if (GetCardType() != CardType.Spell || triggerData.GetTrigger() != CardTriggerType.OnCast )
            {
                AppendTriggerTextAsUpgrade(triggerName, description, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Walks every upgrade trigger, whether it came from permanent or temporary modifiers, and
    /// prints spell on-cast ones as bare text with the permanent tag.
    /// </summary>
    void SetupOnCastTriggerUpgradeText(bool useUpgradeHighlightTextTags)
    {
        foreach (CardTriggerEffectState trigger in upgradeTriggers)
        {
            var descriptionKey = trigger.GetDescriptionKey();
            string description = descriptionKey.HasTranslation() ? descriptionKey.Localize(new CardEffectLocalizationContext(trigger, relicManager)) : "NO DESCRIPTION PROVIDED";

            if (GetCardType() == CardType.Spell && trigger.GetTrigger() == CardTriggerType.OnCast)
            {
                AppendTextAsUpgrade(description, false, useUpgradeHighlightTextTags);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    void SetupRoomModifierBodyUpgradeText(List<RoomModifierData> roomModifiers, bool areTempModifiers, bool useUpgradeHighlightTextTags)
    {
        // ", " is appended between entries after each entry's newline, even when an entry has no
        // translated description: two modifiers give description, newline, ", ", description,
        // newline.
        for (int i = 0; i < roomModifiers.Count; i++)
        {
            var roomModifier = roomModifiers[i];
            if (roomModifier.GetDescriptionKey().HasTranslation())
            {
                string description = roomModifier.GetDescriptionKey().Localize(roomModifier);

                AppendTextAsUpgrade(description, areTempModifiers, useUpgradeHighlightTextTags);

                stringBuilder.Append(Environment.NewLine);
            }

            if (i < roomModifiers.Count - 1)
                stringBuilder.Append(", ");
        }
    }

    #endregion

    /// <summary>
    /// Only logs; the card keeps working with the Invalid type.
    /// </summary>
    void TestValidity()
    {
        if(cardType == CardType.Invalid)
        {
            Log.Error(LogGroups.Gameplay, "Invalid card data, card must have a valid type when set up.");
        }
    }

    bool IsCharacterSpawnEffect(ICardEffect cardEffect)
    {
        return cardEffect is CardEffectSpawnMonster;
    }

    /// <summary>
    /// True when any upgrade in the given set adds a trait whose resolved type equals traitType.
    /// </summary>
    bool IsUpgradeTrait(Type traitType, CardStateModifiers checkModifiers)
    {
        foreach (CardUpgradeState upgrade in checkModifiers.GetCardUpgrades())
        {
            foreach (CardTraitData traitDataUpgrade in upgrade.GetTraitDataUpgrades())
            {
                if (TypeNameCache.GetType(traitDataUpgrade.GetTraitStateName()) == traitType)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any upgrade in the given set lists a trait name that resolves to traitType for
    /// removal.
    /// </summary>
    bool IsUpgradeRemovedTrait(Type traitType, CardStateModifiers checkModifiers)
    {
        foreach (CardUpgradeState upgrade in checkModifiers.GetCardUpgrades())
        {
            foreach (var removeTraitStateName in upgrade.GetRemoveTraitUpgrades())
            {
                if (TypeNameCache.GetType(removeTraitStateName) == traitType)
                    return true;
            }
        }

        return false;
    }

#region Active In Round Tracking

    /// <summary>
    /// Replaces the previous snapshot with every hero and monster currently in the room.
    /// </summary>
    public void CacheRoomStateCharactersAtTimeOfCardPlay( RoomState roomState )
    {
        charactersInRoomAtTimeOfCardPlay.Clear();
        roomState.AddCharactersToList(charactersInRoomAtTimeOfCardPlay, Team.Type.Heroes | Team.Type.Monsters);
    }

    /// <summary>
    /// A destroyed or dead character is reported absent even if it was in the snapshot.
    /// </summary>
    public bool CharacterInRoomAtTimeOfCardPlay( CharacterState character )
    {
        if ( character == null )
        { 
            return false;
        }

        if ( character.IsDestroyed || character.IsDead )
        {
            return false;
        }

        return charactersInRoomAtTimeOfCardPlay.Contains(character);
    }

#endregion

    /// <summary>
    /// Sums the per-rarity duplicate cost of every permanent upgrade's linked pact rarity;
    /// temporary upgrades add nothing, and a card with no upgrades costs 0.
    /// </summary>
    public int GetCrystalsDupeCost(BalanceData balanceData)
    {
        int currentCrystalCost = 0;

        foreach( var mod in GetCardStateModifiers().GetCardUpgrades() )
        {
            var modRarity = mod.GetLinkedPactDuplicateRarity();
            currentCrystalCost += balanceData.GetCrystalsOnDupeCostForRarity(modRarity);
        }

        return currentCrystalCost;
    }

    void RefreshCombinedCardTraits(bool forceRefresh = false)
    {
        // Rebuilds only when forced, when marked dirty, or when either modifier set's dirty
        // counter changed since the last rebuild.
        if (!forceRefresh && !refreshCombinedTraitsDirty &&
            refreshCombinedTraitsCardModifiersDirtyCount == cardModifiers.CombinedTraitsDirtyCount &&
            refreshCombinedTraitsTempCardModifiersDirtyCount == temporaryCardModifiers.CombinedTraitsDirtyCount)
            return;

                
        //Find replace traits, for example Cold trait that needs to become Frostbite
        List<CardStateModifiers.CardTraitReplacements> traitReplacements = cardModifiers.GetTraitReplacements();;
        foreach (var traitReplacement in traitReplacements)
        {
            var oldTrait = traitReplacement.oldTrait;
            var newTrait = traitReplacement.newTrait;

            // Base traits are matched by the full runtime type name, and only the first match per
            // replacement is swapped; the replacement copies its data, renames the trait state and
            // is re-added at the same index, which changes the base traits list permanently.
            var replaceTraitState = traits.Find(t => t.GetType().ToString() == oldTrait);
            if (replaceTraitState != null)
            {
                var replaceTraitData = replaceTraitState.GetCardTraitData().Copy();
                var replaceIdx = traits.IndexOf(replaceTraitState);
                traits.Remove(replaceTraitState);
                replaceTraitData.traitStateName = newTrait;
                AddTrait(replaceTraitData, replaceIdx);
            }
        }


        var tempTraits = temporaryCardModifiers.GetTemporaryTraits();

        // A new list instance is built, so copies already handed out and the old list AddTrait
        // inserted into are discarded.
        combinedTraits = new List<CardTraitState>(traits.Count + tempTraits.Count);

        combinedTraits.AddRange(traits);
        combinedTraits.AddRange(tempTraits);

        //add/create unique trait types in single set to avoid multiple foreach-lists/arrays for 2 lists
        combinedTraitTypes.Clear();
        foreach (CardTraitState traitState in combinedTraits)
        {
            combinedTraitTypes.Add( traitState.GetType());
        }

        //Add temp upgrade traits that do not exist yet
        foreach (CardUpgradeState tempUpgrade in temporaryCardModifiers.GetCardUpgrades())
        {
            foreach (var traitDataUpgrade in tempUpgrade.GetTraitDataUpgrades())
            {
                // Temporary upgrade traits whose type is already present are skipped, so several
                // temporary upgrades adding the same type produce one state.
                if (!combinedTraitTypes.Contains(TypeNameCache.GetType(traitDataUpgrade.GetTraitStateName())))
                {
                    bool didReplace = false;
                    //Check if we are replacing with a tempUpgrade
                    foreach (var traitReplacement in traitReplacements)
                    {
                        var oldTrait = traitReplacement.oldTrait;
                        var newTrait = traitReplacement.newTrait;
                        
                        if (traitDataUpgrade.traitStateName == oldTrait)
                        {
                            didReplace = true;
                            var replaceTraitData = traitDataUpgrade.Copy();
                            replaceTraitData.traitStateName = newTrait;

                            if (!combinedTraitTypes.Contains(TypeNameCache.GetType(newTrait)))
                            {
                                // Marked as a temporary replacement so the trait text pass
                                // highlights it as a temporary upgrade.
                                var newReplaceTraitState = GetNewCardTraitState(replaceTraitData, true);
                                combinedTraits.Add(newReplaceTraitState);
                                combinedTraitTypes.Add(newReplaceTraitState.GetType());
                            }

                            break;
                        }
                    }
                    if (!didReplace)
                    {
                        var traitState = GetNewCardTraitState(traitDataUpgrade);
                        combinedTraits.Add(traitState);
                        combinedTraitTypes.Add(traitState.GetType());
                    }
                }
            }
        }

        //if we have both self-purge & exhaust, give preference to self-purge (only show self-purge text).
        //KEEP IT on card - as long as purge reasons might get shown in tooltip or dev-menu
        if ( combinedTraitTypes.Contains( typeof(CardTraitExhaustState) ) && 
             combinedTraitTypes.Contains( typeof(CardTraitSelfPurge) ) )
        {
            for ( var i = 0; i < combinedTraits.Count; i++ )
            {
                if ( combinedTraits[i].GetType() == typeof(CardTraitExhaustState) )
                {
                    // cannot remove, so replace it with a no-trait, that won't show text nor have any other effect.            
                    combinedTraits.Insert(i, new CardTraitDummy());
                    // Inserting the dummy and then removing the next slot swaps it in place,
                    // keeping the count and the loop index valid.
                    combinedTraits.RemoveAt(i + 1);
                }
            }

            //remove cached unique types as it's currently wrong
            combinedTraitTypes.RemoveWhere( type => type == typeof(CardTraitExhaustState) );
        }
        
        //Support multiple instances of HTC/HTR applied, combining multiple text description duplicates into one with an increment param, since we only show exhaust once text
        //Might be better to somehow sort and regroup ExhaustState type, to combine with the first index 
        //   but that were another "sorting group" (ordering by count/patch CardTraitExhaustState) that were less straightforward than this? Who knows?
        //NOT perfect when HTC and HTR are applied, since there are 2 ExhaustState instances at that point, but creates a the scenario that also needs to be tested.
        if ( combinedTraitTypes.Contains( typeof(CardTraitExhaustState) ) )
        {
            bool foundFirst = false;
            // Scanning from the end keeps the last exhaust state and turns earlier ones into
            // dummies: [Exhaust, X, Exhaust] becomes [Dummy, X, Exhaust].
            for ( var i = combinedTraits.Count - 1; i >= 0; i-- )
            {
                if ( combinedTraits[i].GetType() == typeof(CardTraitExhaustState) )
                {
                    if ( foundFirst == false )
                    {
                        foundFirst = true;
                    }
                    else
                    {
                        // cannot remove, so replace it with a no-trait, that won't show text nor have any other effect.            
                        combinedTraits.Insert(i, new CardTraitDummy());
                        combinedTraits.RemoveAt(i + 1);
                    }
                }
            }
        }

        // Recording the counters lets later calls skip the rebuild until a modifier set changes or
        // the flag is set again.
        refreshCombinedTraitsDirty = false;
        refreshCombinedTraitsCardModifiersDirtyCount = cardModifiers.CombinedTraitsDirtyCount;
        refreshCombinedTraitsTempCardModifiersDirtyCount = temporaryCardModifiers.CombinedTraitsDirtyCount;
    }

    /// <summary>
    /// ("Frozen", true, true) gives
    /// "&lt;tempUpgradeHighlight&gt;Frozen&lt;/tempUpgradeHighlight&gt;"; with highlighting off the
    /// text is returned unchanged.
    /// </summary>
    string FormatTextAsUpgrade(string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
    {
        if(useUpgradeHighlightTextTags)
            return string.Format("<{0}>{1}</{0}>", (isTempModifier ? TempUpgradeTextHighlightTag : UpgradeTextHighlightTag), text);

        return text;
    }

    void AppendTextAsUpgrade(string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
    {
        stringBuilder.Append(FormatTextAsUpgrade(text, isTempModifier, useUpgradeHighlightTextTags));
    }

    void AppendTriggerTextAsUpgrade(string trigger, string description, bool isTempModifier, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade, int newContentIndex = 0)
    {
        if (useUpgradeHighlightTextTags)
        {
            string upgradeTextHighlightTag = isTempModifier ? TempUpgradeTextHighlightTag : UpgradeTextHighlightTag;
            // With whole-upgrade highlighting and a known unchanged prefix, the prefix stays plain
            // and only the rest of the description is wrapped in the tag; otherwise the localized
            // highlighted format receives the tag, trigger name and description, in that order.
            if (highlightEntireUpgrade && newContentIndex > 0)
            {
                string newContent = description.Substring(0, newContentIndex);
                string descriptionLine = description.Substring(newContentIndex);
                string formattedDescription = string.Format("{1}<{0}>{2}</{0}>", upgradeTextHighlightTag, newContent, descriptionLine);
                stringBuilder.AppendFormat("TextFormat_Colon".Localize(), trigger, formattedDescription);
            }
            else
            {
                string highlightedTextFormat = highlightEntireUpgrade ? "TextFormat_Colon_Highlighted_Entire" : "TextFormat_Colon_Highlighted";
                stringBuilder.AppendFormat(highlightedTextFormat.Localize(), upgradeTextHighlightTag, trigger, description);
            }
        }
        else
        {
            stringBuilder.AppendFormat("TextFormat_Colon".Localize(), trigger, description);
        }
    }

    /// <summary>
    /// Static variant for the static replacement-value path: it rewrites the string in place
    /// instead of appending to the shared builder.
    /// </summary>
    static void AppendTextAsUpgrade(ref string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
    {
        if (useUpgradeHighlightTextTags)
            text = string.Format("<{0}>{1}</{0}>", (isTempModifier ? TempUpgradeTextHighlightTag : UpgradeTextHighlightTag), text);
    }
    
    public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        // Returns the card's value for a localization parameter through the shared static path, so
        // modified values are highlighted.
        return GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param);
    }

    public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        // The modified flag is discarded; only the integer amount decides plural forms.
        return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out bool isModified);
    }

    /// <summary>
    /// Tries the string value first and falls back to the integer value, returning null when
    /// neither exists; the integer call's modified flag replaces the string call's. Modified values
    /// get the modified-power format and temporary highlight unless suppressed. Example: an
    /// unmodified -2 becomes "&lt;nobr&gt;-2&lt;/nobr&gt;", an unmodified 5 stays "5".
    /// </summary>
    public static string GetCardTextReplacementValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, string param, bool suppressHighlight = false)
    {
        string retString;

        retString = CardTextReplacements.GetCardTextReplacementStringValue(cardData, relicManager, saveManager, characterContext, param, out bool isModified);

        bool isNumericString = false;

        if (retString.IsNullOrEmpty())
        {
            var integerValue = CardTextReplacements.GetCardTextReplacementIntegerValue(cardData, relicManager, saveManager, characterContext, param, out isModified);
            if (integerValue == null)
                return null;

            retString = integerValue.Value.ToString();
            // Only negative integers set this flag, so an unmodified positive number is returned
            // without the nobr wrapper.
            isNumericString = integerValue.Value < 0;
        }

        if (isModified)
        {
            if (suppressHighlight)
            {
                retString = retString + "";
            }
            else
            {
                retString = string.Format("TextFormat_ModifiedPower".Localize(), retString);
                AppendTextAsUpgrade(ref retString, true, true);
            }
        }


        string noBreak;
        // Modified values and negative integers are wrapped in nobr so the line cannot break
        // inside them.
        if (isNumericString || isModified)
            noBreak = "<nobr>";
        else
            noBreak = string.Empty;


        string suffix;
        if (isNumericString || isModified)
            suffix = "</nobr>";
        else
            suffix = string.Empty;


        retString = noBreak + retString + suffix;

        return retString;
    }

}
