/*
 * Drives the label and interactivity of a purchase button. SetValue stores a gold cost or builds
 * crystal text. Gold updates go through HandleGoldChanged into SetAffordable, which toggles the
 * button state and picks the cost color, and every change ends in Refresh. Refresh shows any
 * alternate text as it is; otherwise it wraps the cost and a gold icon in a localized format
 * chosen by the deck mode, so SetDeckMode only shows on the next refresh.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LansaLix;

public class BuyButton : MonoBehaviour, IGameUISubComponent
{
	[SerializeField]
	private UnityEngine.Color defaultTextColor = UnityEngine.Color.white;

	[SerializeField]
	private UnityEngine.Color unaffordableTextColor = new UnityEngine.Color(1f, 0.3f, 0.3f);

	[SerializeField]
	private UnityEngine.Color disabledTextColor = new UnityEngine.Color(1f, 1f, 1f, 0.5f);

	[SerializeField]
	[LocalizedTextKey]
	private string freeKey = string.Empty;

	[SerializeField]
	[LocalizedTextKey]
	private string crystalsTextKey;

	[SerializeField]
	private TMP_Text label;

	/// <summary>
	/// Argument 0 is the cost and argument 1 an RRGGBBAA hex string without the leading hash, which
	/// the format supplies.
	/// </summary>
	private const string iconFormat = "<color=#{1}>{0}</color><sprite name=\"Gold\">";

	private const string ConfirmCostButtonLabelFallbackKey = "ScreenMerchant_BuyButtonLabel";

	/// <summary>
	/// Purge and card duplication always use their own label key, even when the cost is zero.
	/// </summary>
	private Dictionary<DeckScreen.Mode, string> ConfirmCostButtonLabelKeys = new Dictionary<DeckScreen.Mode, string>
	{
		{
			DeckScreen.Mode.Purge,
			"ScreenMerchant_PurgeButtonLabel"
		},
		{
			DeckScreen.Mode.CardDuplication,
			"ScreenMerchant_DupeButtonLabel"
		}
	};

	private DeckScreen.Mode deckMode;

	private GameUISelectableButton _button;

	public GameUISelectableButton button
	{
		get
		{
			return _button ?? (_button = GetComponent<GameUISelectableButton>());
		}
	}

	public bool Interactable
	{
		get
		{
			// Crystal prices set this to true, so the property then reports interactable whatever
			// the button state is.
			return overrideInteractable || button != null && button.CanBeActivated();
		}
		set
		{
			// Unaffordable disables the button, so it ignores input.
			GameObjectUtil.OrNull(button)?.SetState(value ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled, false);
		}
	}

	private int cost;

	private string alternateText;

	private Color costColor;

	private bool overrideInteractable;

	public void SetValue(int value, MerchantData.Currency currency)
	{
		switch (currency)
		{
		case MerchantData.Currency.Gold:
			SetGold(value);
			break;
		case MerchantData.Currency.Crystals:
			SetCrystals(value);
			break;
		}
	}

	private void SetGold(int gold)
	{
		cost = gold;
		alternateText = null;
		Refresh();
	}

	private void SetCrystals(int crystals)
	{
		cost = 0;
		// Crystal prices zero the gold cost, so any non-negative gold amount counts as affordable
		// for them.
		alternateText = string.Format(crystalsTextKey.Localize(), LocalizationUtil.FormatNumber(crystals));
		overrideInteractable = true;
		Refresh();
	}

	public void HandleGoldChanged(int newGold)
	{
		SetAffordable(newGold >= cost);
	}

	public void SetAffordable(bool affordable)
	{
		Interactable = affordable;
		costColor = (affordable ? defaultTextColor : unaffordableTextColor);
		Refresh();
	}

	public void ShowAlternateText(string text)
	{
		alternateText = text;
		Refresh();
	}

	public void SetDeckMode(DeckScreen.Mode deckMode)
	{
		this.deckMode = deckMode;
	}

	private string GetFormatKeyForDeckMode()
	{
		if (ConfirmCostButtonLabelKeys.TryGetValue(deckMode, out var formatKey))
		{
			return formatKey;
		}
		if (cost == 0)
		{
			return freeKey;
		}
		return ConfirmCostButtonLabelFallbackKey;
	}

	private void Refresh()
	{
		if (!string.IsNullOrEmpty(alternateText))
		{
			TextMeshProHelper.SetTextSafe(label, alternateText, true);
			label.color = (Interactable ? defaultTextColor : disabledTextColor);
			return;
		}
		// An unset color is all zero, so until SetAffordable runs the cost uses the default text
		// color.
		if (costColor == default(Color))
		{
			costColor = defaultTextColor;
		}
		// For example, a cost of 50 in white becomes <color=#FFFFFFFF>50</color> followed by the
		// gold sprite, which is then placed into the localized label format.
		string text = string.Format(iconFormat, cost, ColorUtility.ToHtmlStringRGBA(costColor));
		text = string.Format(GetFormatKeyForDeckMode().Localize(), text);
		TextMeshProHelper.SetTextSafe(label, text, true);
	}
}
