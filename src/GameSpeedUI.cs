/*
 * Shows the current game speed on a button as an icon and a tooltip, and marks a preview speed by
 * swapping the button background. Set takes the speed saved for the run and the speed from
 * preferences. When the saved speed is Instant, the preference speed is displayed instead. Start
 * must run before Set, because it fills the icon table and looks up the tooltip provider.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GameUISelectableButton))]
public sealed class GameSpeedUI : MonoBehaviour, ITooltipRehoverable
{
    [SerializeField]
    private Image gameSpeedImage;

    [SerializeField]
    private Sprite normalSpeedIcon;

    [SerializeField]
    private Sprite fastSpeedIcon;

    [SerializeField]
    private Sprite ultraSpeedIcon;
    [SerializeField]
    private Sprite superUltraSpeedIcon;

    [SerializeField]
    private ColorSwapper gameSpeedImageColorSwapper;

    [SerializeField, Space()]
    private Image buttonBackground;

    [SerializeField]
    private Sprite buttonBackgroundSprite;

    [SerializeField]
    private Sprite buttonTempHoverSprite;

    [SerializeField, Space(), LocalizedTextKey]
    private string gameSpeedTitleTooltipKey;

    [SerializeField, LocalizedTextKey]
    private string gameSpeedDescriptionTooltipKey;

    /// <summary>
    /// Localization keys for the speed names inserted into the tooltip description.
    /// </summary>
    private static readonly Dictionary<SaveManager.GameSpeed, string> _gameSpeedKeys = new()
    {
        { SaveManager.GameSpeed.Normal, "GameSpeedUI_GameSpeed_Normal" },
        { SaveManager.GameSpeed.Fast, "GameSpeedUI_GameSpeed_Fast" },
        { SaveManager.GameSpeed.Ultra, "GameSpeedUI_GameSpeed_Ultra" },
        { SaveManager.GameSpeed.SuperUltra, "GameSpeedUI_GameSpeed_SuperUltra" },
        { SaveManager.GameSpeed.Instant, "GameSpeedUI_GameSpeed_Instant" },
    };

    /// <summary>
    /// Static, so it is filled from the first instance's sprites and shared by every later
    /// instance.
    /// </summary>
    private static Dictionary<SaveManager.GameSpeed, Sprite> _gameSpeedIcons;

    public IGameUIComponent gameUISelectable { get; private set; }

    public TooltipProviderComponent tooltipProvider { get; private set; }

    private void Start()
    {
        gameUISelectable = GetComponent<IGameUIComponent>();
        tooltipProvider = GetComponent<TooltipProviderComponent>();

        // Instant has no icon of its own and reuses the super ultra sprite.
        _gameSpeedIcons = _gameSpeedIcons ?? new Dictionary<SaveManager.GameSpeed, Sprite>()
        {
            { SaveManager.GameSpeed.Normal, normalSpeedIcon },
            { SaveManager.GameSpeed.Fast, fastSpeedIcon },
            { SaveManager.GameSpeed.Ultra, ultraSpeedIcon },
            { SaveManager.GameSpeed.SuperUltra, superUltraSpeedIcon },
            { SaveManager.GameSpeed.Instant, superUltraSpeedIcon },
        };
    }

    public void Set(SaveManager.GameSpeed saveGameSpeed, SaveManager.GameSpeed preferencesGameSpeed)
    {
        // For example, a saved speed of Instant with a preference of Fast uses the Fast icon and
        // tooltip.
        var gameSpeed = saveGameSpeed == SaveManager.GameSpeed.Instant ? preferencesGameSpeed : saveGameSpeed;

        gameSpeedImage.sprite = _gameSpeedIcons[gameSpeed];

        if (tooltipProvider != null)
        {
            tooltipProvider.ClearTooltips();
            var title = gameSpeedTitleTooltipKey.Localize();
            // The description text receives the localized speed name as {0}.
            var content = string.Format(gameSpeedDescriptionTooltipKey.Localize(), _gameSpeedKeys[gameSpeed].Localize());
            tooltipProvider.AddTooltip(new TooltipContent(title, content));
        }

        // With an Instant save, the displayed speed equals the preference, so the plain background
        // is used.
        if (saveGameSpeed != SaveManager.GameSpeed.Instant)
        {
            // "Temp" means "hovering preview".
            buttonBackground.sprite = gameSpeed != preferencesGameSpeed ? buttonTempHoverSprite : buttonBackgroundSprite;
        }
        else
        {
            buttonBackground.sprite = buttonBackgroundSprite;
        }
    }
}
