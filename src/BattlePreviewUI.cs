/*
 * Shows whether battle preview is on through an icon, a tooltip and the button background. The
 * background also signals when the save's setting differs from the stored preference.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GameUISelectableButton))]
public sealed class BattlePreviewUI : MonoBehaviour, ITooltipRehoverable
{
	[SerializeField] private Image battlePreviewIcon;
	[SerializeField] private Sprite disabledIcon;
	[SerializeField] private Sprite enabledIcon;

	[Space]
	[SerializeField] private Image buttonBackground;
	[SerializeField] private Sprite buttonBackgroundSprite;
	[SerializeField] private Sprite buttonActiveSprite;
	[SerializeField] private Sprite buttonTempHoverSprite;

	[Space]
	[SerializeField, LocalizedTextKey] private string tooltipTitleKey;
	[SerializeField, LocalizedTextKey] private string tooltipDescriptionKey;
	[SerializeField, LocalizedTextKey] private string tooltipEnabledKey;
	[SerializeField, LocalizedTextKey] private string tooltipDisabledKey;

	public IGameUIComponent gameUISelectable { get; private set; }
	public TooltipProviderComponent tooltipProvider { get; private set; }

	/// <summary>
	/// Both components are fetched in Start, so Set calls made before Start skip the tooltip.
	/// </summary>
	private void Start()
	{
		gameUISelectable = GetComponent<IGameUIComponent>();
		tooltipProvider = GetComponent<TooltipProviderComponent>();
	}

	public void Set(bool savePreviewEnabled, bool preferencesPreviewEnabled)
	{
		battlePreviewIcon.sprite = savePreviewEnabled ? enabledIcon : disabledIcon;
		string stateString = savePreviewEnabled ? tooltipEnabledKey : tooltipDisabledKey;
		
		if (tooltipProvider != null)
		{
			tooltipProvider.ClearTooltips();

			var tooltipTitle = tooltipTitleKey.Localize();
			// The localized enabled or disabled word is inserted into slot {0} of the localized
			// description.
			var tooltipContent = string.Format(tooltipDescriptionKey.Localize(), stateString.Localize());
			tooltipProvider.AddTooltip(new TooltipContent(tooltipTitle, tooltipContent));
		}

		if (savePreviewEnabled)
		{
			// Enabled in the save but not in preferences shows the temporary-hover sprite; when
			// both agree it shows the active sprite.
			buttonBackground.sprite = savePreviewEnabled != preferencesPreviewEnabled ? buttonTempHoverSprite : buttonActiveSprite;
		}
		else
		{
			buttonBackground.sprite = buttonBackgroundSprite;
		}
	}
}
