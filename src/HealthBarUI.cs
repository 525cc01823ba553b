/*
 * Drives a character's health widget: the HP text, armor count and tooltip, fill bar,
 * status-dependent heart sprite, and a floating preview label that predicts the outcome of a
 * pending action. Setup or ApplyStateToUI read a CharacterState and funnel into SetHealth, which
 * caches health, armor and max HP so SetShowMaxHp can redraw without the state. The colour lookup
 * is static and is filled once from the colours of the first instance that runs Setup. That lookup
 * is used by SetCurrentHealthColor and EnableHealthPreview, so one Setup must have run first.
 * SetModifiable(false) freezes the health text, armor and colours until it is re-enabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;
using LansaLix.Logging;

public sealed class HealthBarUI : MonoBehaviour
{
    [SerializeField]
    private Image fillImage;
    
    [SerializeField]
    private List<SpriteSwapper> swappableImages;
    
    [SerializeField]
    private TextMeshProUGUI currentHealthText;
    
    [SerializeField]
    private GameObject textContainer;
    
    [SerializeField]
    private TextMeshProUGUI armorText;
    
    [SerializeField]
    private GameObject armorContainer;

    [SerializeField]
    private TooltipProviderComponent armorTooltipProvider;

    [SerializeField]
    private TextMeshProUGUI healthPreviewText;
    
    [SerializeField]
    private GameObject healthPreviewContainer;

    [SerializeField]
    [LocalizedTextKey]
    [Header("Health Key Strings")]
    private string healthStandardKey;
    
    [SerializeField]
    [LocalizedTextKey]
    private string healthMaxHpKey;

    /// <summary>
    /// Shared by every health bar and built only when null, so the serialized colours of later
    /// instances never change it.
    /// </summary>
    private static Dictionary<HealthColor, Color> HealthColorToColor;
    
    [SerializeField]
    [Header("Preview Colors")]
    private Color defaultColor = Color.white;
    
    [SerializeField]
    private Color damageColor = Color.white;
    
    [SerializeField]
    private Color healColor = Color.white;
    
    [SerializeField]
    private Color noChangeColor = Color.white;
    
    [SerializeField]
    private Color deadColor = Color.red;

    [SerializeField]
    private Color despawnColor = Color.cyan;
    
    [SerializeField]
    private Color eatenColor = Color.cyan;

    [SerializeField]
    private Color burnoutColor = Color.cyan;

    [SerializeField]
    [LocalizedTextKey]
    [Header("Preview Strings")]
    private string previewNoChangeString;
    
    [SerializeField]
    [LocalizedTextKey]
    private string previewWillDieString;

    [SerializeField]
    [LocalizedTextKey]
    private string previewWillDespawnString;
    
    [SerializeField]
    [LocalizedTextKey]
    private string previewWillHealString;
    
    [SerializeField]
    [LocalizedTextKey]
    private string previewWillDamageString;

    [SerializeField]
    [LocalizedTextKey]
    private string previewWillBeEatenString;

    [SerializeField]
    [LocalizedTextKey]
    private string previewWillBurnoutString;
    
    
    // the following are for the fill image stats
    private int cachedHealth;
    private int cachedMaxHp;
    private int cachedArmor;
    private bool showMaxHP;
    /// <summary>
    /// Status flags refreshed only by ApplyStateToUI; SetHealth reads them to pick the heart
    /// sprite, so Setup alone keeps whatever flags were cached before.
    /// </summary>
    private bool cachedIsHeartless;
    private bool cachedIsFragile;
    private bool cachedIsUntouchable;

    /// <summary>
    /// When false, SetHealth and SetCurrentHealthColor return immediately; previews and the tooltip
    /// still update.
    /// </summary>
    private bool modifiable = true;
    
    public struct HealthPreviewParameters
    {
        public int damageDealt;
        public bool willDie;
        public bool willDespawn;
        public bool willBeEaten;
        public bool willBurnout;
        public bool willBeSacrifice;
        public bool stateHasChanged;

        /// <summary>
        /// Copies every field into separate locals so EnableHealthPreview can branch on them by
        /// name.
        /// </summary>
        public void Extract(out int damageDealt, out bool willDie, out bool willDespawn, out bool willBeEaten, out bool willBurnout, out bool willBeSacrifice, out bool stateHasChanged)
        {
            damageDealt = this.damageDealt;
            willDie = this.willDie;
            willDespawn = this.willDespawn;
            willBeEaten = this.willBeEaten;
            willBurnout = this.willBurnout;
            willBeSacrifice = this.willBeSacrifice;
            stateHasChanged = this.stateHasChanged;
        }
    }

    public enum HealthColor
    {
        Normal,
        Damage,
        Heal,
        NoChange,
        Dead,
        Despawn,
        Eaten,
        Burnout,
    }

    /// <summary>
    /// Ordinals are passed straight to SpriteSwapper.SetSprite, so this order must match the sprite
    /// list order: Default 0, Damaged 1, Heartless 2, Fragile 3, Untouchable 4.
    /// </summary>
    private enum HealthSpriteIcon
    {
        Default,
        Damaged,
        Heartless,
        Fragile,
        Untouchable
    }

    public void Setup(CharacterState characterState)
    {
        Log.Verbose(LogGroups.Gameplay, $"Running HealthBarUI.Setup for {characterState}");
        if (HealthColorToColor == null)
        {
            HealthColorToColor = new Dictionary<HealthColor, Color>
            {
                {HealthColor.Normal, defaultColor},
                {HealthColor.Damage, damageColor},
                {HealthColor.Heal, healColor},
                {HealthColor.NoChange, noChangeColor},
                {HealthColor.Dead, deadColor},
                {HealthColor.Despawn, despawnColor},
                {HealthColor.Eaten, eatenColor},
                {HealthColor.Burnout, burnoutColor},
            };
        }
        // Armor is passed as its raw stack count, and the armor UI is hidden whenever that count
        // is 0.
        SetHealth(characterState.GetHP(), characterState.GetStatusEffectStacks("armor"), characterState.GetMaxHP(), keepArmorIfNoStacks: false);
        RefreshArmorTooltip(characterState);
    }

    public void ApplyStateToUI(CharacterState characterState)
    {
        bool combatAllowed = false;
        // If the spawn point or its room owner is missing, combatAllowed stays false and the whole
        // bar is hidden.
        if (characterState.GetSpawnPoint(false) != null && characterState.GetSpawnPoint(false).GetRoomOwner() != null)
        {
            combatAllowed = characterState.GetSpawnPoint(false).GetRoomOwner().GetCombatAllowed();
        }
        if (characterState.IsOuterTrainBoss())
        {
            combatAllowed = true; // boss is all the way on the top floor of the train, outside of the context for which that indicates combat being prohibited
        }
        gameObject.SetActive(combatAllowed); // no hp visualizer off-battle, and also none in class select or character select

        // These must be set before SetHealth below, since the sprite choice there reads them.
        cachedIsHeartless = characterState.HasStatusEffect("heal immunity");
        cachedIsFragile = characterState.HasStatusEffect("fragile");
        cachedIsUntouchable = characterState.HasStatusEffect("untouchable");
        SetHealth(characterState.GetHP(), characterState.GetStatusEffectStacks("armor"), characterState.GetMaxHP(), keepArmorIfNoStacks: false);
        RefreshArmorTooltip(characterState);
        // Only toggled when it differs from the current active state, avoiding redundant SetActive
        // calls each refresh.
        if (characterState.GetStatsDisplayEnabled() != textContainer.activeSelf)
        {
            textContainer.SetActive(characterState.GetStatsDisplayEnabled());
        }
    }

    public void SetShowMaxHp(bool value)
    {
        this.showMaxHP = value;

        // Redraws from the cache with keepArmorIfNoStacks false, so a 0-armor display is hidden
        // again.
        SetHealth(cachedHealth, cachedArmor, cachedMaxHp, false);
    }

    public void SetCurrentHealthColor(HealthColor healthColorKey, HealthColor armorColorKey)
    {
        if (!modifiable)
            return;
        
        // A missing key falls back to defaultColor rather than leaving the previous colour.
        if (HealthColorToColor.TryGetValue(healthColorKey, out var healthColor))
        {
            currentHealthText.color = healthColor;
        }
        else
        {
            currentHealthText.color = defaultColor;
        }

        if (HealthColorToColor.TryGetValue(armorColorKey, out var armorColor))
        {
            armorText.color = armorColor;
        }
        else
        {
            armorText.color = defaultColor;
        }
    }

    public void SetModifiable(bool modifiable)
    {
        this.modifiable = modifiable;
    }

    public void SetHealth(int health, int armor, int maxHp, bool keepArmorIfNoStacks = false)
    {
        if (!modifiable)
            return;
        
        cachedHealth = health;
        cachedMaxHp = maxHp;
        cachedArmor = armor;
        
        string healthString = this.showMaxHP ? healthMaxHpKey : healthStandardKey;
        
        // The localized format receives health then max HP; healthStandardKey's format can ignore
        // the second value.
        TextMeshProHelper.SetTextSafe(currentHealthText, healthString.Localize(), cachedHealth, cachedMaxHp);

        // If `keepArmorIfNoStacks` is set, then this method just won't modify the visibility of the armor UI, and will keep it on (and presumably set at 0).
        bool shouldShowArmor = cachedArmor > 0;
        if (keepArmorIfNoStacks)
        {
            // Example: armor 0 with the container already active and this flag true leaves it
            // shown, and the text below reads 0.
            shouldShowArmor |= armorContainer.activeSelf;
        }
        armorContainer.SetActive(shouldShowArmor);
        
        
        TextMeshProHelper.SetTextSafe(armorText, "{0}", cachedArmor);

        if (fillImage)
        {
            float fill = cachedHealth / (float)cachedMaxHp;
            fillImage.fillAmount = fill; // these are ints so the division will always be done as floats, but make sure cachedMaxHp is not 0
        }
        
        if (!(swappableImages.IsNullOrEmpty()))
        {
            foreach (var imageSwap in swappableImages)
            {
                // Full or overhealed health picks Default, anything lower Damaged; the statuses
                // below then override with priority Untouchable, Fragile, Heartless. Example: 5 of
                // 10 HP while fragile gives sprite 3.
                HealthSpriteIcon displayIcon = cachedHealth >= cachedMaxHp ? HealthSpriteIcon.Default : HealthSpriteIcon.Damaged;
                
                if (cachedIsUntouchable)
                {
                    displayIcon = HealthSpriteIcon.Untouchable;
                }
                else if (cachedIsFragile)
                {
                    displayIcon = HealthSpriteIcon.Fragile;
                }
                else if (cachedIsHeartless)
                {
                    displayIcon = HealthSpriteIcon.Heartless;
                }

                imageSwap.SetSprite((int)displayIcon);
            }
        }
    }

    public int GetCachedHealth()
    {
        return cachedHealth;
    }

    public int GetCachedArmor()
    {
        return cachedArmor;
    }
    

    /// <summary>
    /// Placeholder shown before outcome parameters are known: an ellipsis in the default colour
    /// with auto-sizing on.
    /// </summary>
    public void ShowDefaultHealthPreview()
    {
        this.healthPreviewText.color = defaultColor;
        TextMeshProHelper.SetTextSafe(healthPreviewText, "…", true);
        this.healthPreviewText.enableAutoSizing = true;
        this.healthPreviewContainer.SetActive(true);
    }
    
    public void EnableHealthPreview(HealthPreviewParameters healthPreviewParameters)
    {
        healthPreviewParameters.Extract(out int damageDealt, out bool willDie, out bool willDespawn, out bool willBeEaten, out bool willBurnout, out bool willBeSacrifice, out bool stateHasChanged);

        // Starts as "no change" with the NoChange colour; the chain below keeps only the first
        // matching case, in the order eaten, burnout, death, despawn, positive, negative,
        // changed-at-zero.
        string labelText = previewNoChangeString.Localize();

        Color color = Color.white;

        HealthColor healthColorKey = HealthColor.NoChange;

        if(willBeEaten)
        {
            healthColorKey = HealthColor.Eaten;
            labelText = previewWillBeEatenString.Localize();
        }
        else if (willBurnout)
        {
            healthColorKey = HealthColor.Burnout;
            labelText = previewWillBurnoutString.Localize();
        }
        else if (willDie)
        {
            healthColorKey = HealthColor.Dead;
            // A death marked as sacrifice keeps the Dead colour but uses the despawn wording.
            labelText = willBeSacrifice ? previewWillDespawnString.Localize() : previewWillDieString.Localize();
        }
        else if (willDespawn)
        {
            healthColorKey = HealthColor.Despawn;
            labelText = previewWillDespawnString.Localize();
        }
        else if (damageDealt > 0)
        {
            healthColorKey = HealthColor.Heal;
            labelText = string.Format(previewWillHealString.Localize(), damageDealt);
        }
        else if (damageDealt < 0)
        {
            healthColorKey = HealthColor.Damage;
            labelText = string.Format(previewWillDamageString.Localize(), damageDealt);
        }
        else if (stateHasChanged)
        {
            // State changed but no HP delta: damage wording with 0 and the NoChange colour.
            labelText = string.Format(previewWillDamageString.Localize(), 0);
        }

        // Colour stays white if the key is missing from the shared lookup.
        if (HealthColorToColor.TryGetValue(healthColorKey, out Color newColor))
        {
            color = newColor;
        }
        
        healthPreviewText.color = color;
        
        TextMeshProHelper.SetTextSafe(healthPreviewText, labelText, false);
        
        // Depends on the raw flags, not on which label won: eaten plus willDie still gets the
        // fixed maximum size.
        if (willDie || willDespawn)
        {
            healthPreviewText.enableAutoSizing = false;
            healthPreviewText.fontSize = healthPreviewText.fontSizeMax;
        }
        else
        {
            healthPreviewText.enableAutoSizing = true;

        }

        healthPreviewContainer.SetActive(true);
    }
    
    public void DisableHealthPreview()
    {
        healthPreviewContainer.SetActive(false);
    }

    public void RefreshArmorTooltip(CharacterState characterState)
    {
        // Tooltips are cleared first, so with no armor state or zero stacks the provider ends up
        // empty.
        if(armorTooltipProvider) {
            armorTooltipProvider.ClearTooltips();
            StatusEffectState armorState = characterState.GetStatusEffect("armor");
            int armorCount = characterState.GetStatusEffectStacks("armor");
            if (armorState != null && armorCount > 0)
            {
                armorTooltipProvider.AddTooltip(TooltipUI.GetStatusEffectCharacterContent(armorState, armorCount, StatusEffectManager.Instance, characterState));
            }
            
        }
    }
    
    public RectTransform GetHealthPreviewTransform()
    {
        // Yields null if the container's transform is not a RectTransform.
        return healthPreviewContainer.transform as RectTransform;
    }
}
