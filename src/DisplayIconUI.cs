/*
 * Shows one status-effect icon from IconDisplayData. Set chooses the background sprite and tint,
 * fills the icon, count text and tooltip, and activates the object; Clear hides it. The remaining
 * public methods swap to an alternate background or toggle the particle effects. Each helper
 * checks its serialized reference first, so an unassigned field is skipped instead of failing.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class DisplayIconUI : MonoBehaviour, IDataView<StatusEffectsDisplayData.IconDisplayData>
{
    [SerializeField] private Image iconImage;
    [SerializeField] private Image bgImage;
    [SerializeField] private TextMeshProUGUI iconText;

    [SerializeField] private ParticleSystem triggerVFX;
    [SerializeField] private ParticleSystem persistentVFX;

    [SerializeField] private SpriteSwapper bgSpriteSwapper;
    [SerializeField] private TooltipProviderComponent tooltipProvider;

    public bool CanBeSilenced { get; private set; }

    public void Set(StatusEffectsDisplayData.IconDisplayData data, int index = 0)
    {
        // The accessibility color decides the background. If it differs from defaultColor, the
        // fallback sprite is drawn with that tint. If it equals defaultColor, the normal bgSprite
        // is drawn in untinted white (1,1,1,1).
        Color iconColor = data.accessibilityColors.GetColor(data.colorType);
        Sprite bgSprite = data.bgSprite;
        if(iconColor != data.defaultColor)
            bgSprite = data.fallbackSprite;
        else
            iconColor = new Color(1f, 1f, 1f, 1f);
        gameObject.SetActive(true);
        SetIconSprite(data.iconSprite);
        SetBgSprite(bgSprite, iconColor);
        // The count appears only when showCount is set; otherwise the text is emptied, so an older
        // number does not linger.
        SetIconText(data.showCount ? data.count.ToString() : string.Empty);
        CanBeSilenced = !data.cannotBeSilenced;
        if ((bool)tooltipProvider)
        {
            // Clearing first stops a reused icon from collecting tooltips across repeated Set
            // calls.
            tooltipProvider.ClearTooltips();
            tooltipProvider.AddTooltip(data.tooltipContent);
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public void PlayTriggerVFX()
    {
        triggerVFX.OrNull()?.Play();
    }

    private void SetIconSprite(Sprite sprite)
    {
        if (sprite != null && iconImage != null)
        {
            iconImage.sprite = sprite;
        }
    }

    public void SetAlternateBackground(bool alternative)
    {
        if (bgSpriteSwapper != null)
        {
            bgSpriteSwapper.SetAlternativeSprite(alternative);
        }
    }

    public void SetVfxEnabled(bool enabled)
    {
        // Each particle system is switched on or off through its GameObject, and each is skipped
        // when its reference is unassigned.
        if (triggerVFX && triggerVFX.gameObject)
            triggerVFX.gameObject.SetActive(enabled);
        if (persistentVFX && persistentVFX.gameObject)
            persistentVFX.gameObject.SetActive(enabled);
    }

    private void SetBgSprite(Sprite sprite, Color albedo)
    {
        // The tint is applied only together with a sprite, so a null sprite leaves both the sprite
        // and the color as they were.
        if (sprite != null && bgImage != null)
        {
            bgImage.sprite = sprite;
            bgImage.color = albedo;
        }
    }

    private void SetIconText(string value)
    {
        if((bool)iconText)
            iconText.SetTextSafe(value);
    }
}
