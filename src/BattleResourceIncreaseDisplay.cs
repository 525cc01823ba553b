/*
 * Shows a resource's modified value as a localized label, coloured by whether it rose above, fell
 * below or matched its base value. The object is active only while hovered or while Set asked for
 * the change to be highlighted. Hover comes from pointer enter and exit routed through
 * ApplyScreenInput, and HandleScreenChanged resets it. The tooltip is rebuilt from the stored
 * value on each Set and on every language change.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class BattleResourceIncreaseDisplay : MonoBehaviour
{
	[SerializeField]
	private MonoBehaviour selectableComponent;
	[SerializeField]
	private TooltipProviderComponent tooltipProvider;
	[SerializeField]
	private TMP_Text label;
	[Space]
	[SerializeField]
	private Color defaultLabelColor;
	[SerializeField]
	private Color increaseLabelColor;
	[SerializeField]
	private Color decreaseLabelColor;
	[SerializeField]
	[LocalizedTextKey( false )]
	private string labelFormatKey;
	[SerializeField]
	[LocalizedTextKey( false )]
	private string valueTooltipFormatKey;
	private int value;
	private bool highlightModification;
	private bool hovered;

	private void Awake()
	{
		RefreshVisibility();
		// Subscribed here and removed in OnDestroy, so the tooltip follows language changes for as
		// long as the component exists.
		CoreSignals.LanguageChanged.AddListener( RefreshTooltip );
	}

	private void OnDestroy()
	{
		CoreSignals.LanguageChanged.RemoveListener( RefreshTooltip );
	}

	public void Set( Data data )
	{
		value = data.modifiedValue;
		TextMeshProHelper.SetTextSafe( label, LocalizationUtil.LocalizeWithNumber( labelFormatKey, data.modifiedValue ) );
		Color c = defaultLabelColor;
		// For example, base 3 with modified 5 picks the increase colour, while equal values keep
		// the default.
		if ( data.modifiedValue > data.baseValue )
			c = increaseLabelColor;
		else if ( data.modifiedValue < data.baseValue )
			c = decreaseLabelColor;
		label.color = c;
		highlightModification = data.highlightModification;
		RefreshVisibility();
		RefreshTooltip();
	}

	public bool ApplyScreenInput( IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID )
	{
		// Only pointer enter or exit on this display's own selectable is consumed; any other input
		// returns false so other handlers can take it.
		if ( triggeredUI != null && triggeredUI.IsGameUIComponent( selectableComponent as IGameUIComponent ) )
		{
			switch ( triggeredMappingID )
			{
				case InputManager.Controls.PointerEnter:
					hovered = true;
					RefreshVisibility();
					return true;
				case InputManager.Controls.PointerExit:
					hovered = false;
					RefreshVisibility();
					return true;
			}
		}

		return false;
	}

	public void HandleScreenChanged()
	{
		hovered = false;
		RefreshVisibility();
	}

	private void RefreshVisibility()
	{
		gameObject.SetActive( hovered || highlightModification );
	}

	private void RefreshTooltip()
	{
		if ( tooltipProvider )
		{
			string fullText = LocalizationUtil.LocalizeWithNumberPlural( valueTooltipFormatKey, value );
			tooltipProvider.SetTooltipLocalized( null, fullText, TooltipDesigner.TooltipDesignType.Default );
		}
	}

	public class Data
	{
		public int baseValue;
		public int modifiedValue;
		public bool highlightModification;
	}
}
