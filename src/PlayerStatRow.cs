/*
 * Displays one leaderboard row, either a player's stats or an empty padding row when the data is
 * null. GameObjectUtil fills the row through Set with the current stat focus and the row index.
 * The leaderboard then calls RefreshForPlayer to mark the local player, and it asks TryTrigger
 * whether input activated this row. The stored playerStats is what both of those later calls read,
 * so Set has to come first.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using LansaLix;


public class PlayerStatRow : MonoBehaviour, IDataView<PlayerStats, PlayerStatFocus>
{
	[SerializeField]
	private GameUISelectableButton button;
	[SerializeField]
	private ColorSwapper background;
	[SerializeField]
	private TMP_Text rankLabel;
	[SerializeField]
	private TMP_Text nameLabel;
	[SerializeField]
	private TMP_Text valueLabel;
	[SerializeField]
	private TMP_Text additionalValueLabel;

	public PlayerStats playerStats { get; private set; }

	public void Clear()
	{
		gameObject.SetActive(false);
		playerStats = null;
	}

	public void Set(PlayerStats data, PlayerStatFocus playerStatFocus, int index)
	{
		gameObject.SetActive(true);

		playerStats = data;

		// Even and odd indexes alternate between background colors 0 and 1.
		background.SetColor(index % 2, 0f, 0, 0f);
		// A null entry gets null passed for its rank and name text.
		TextMeshProHelper.SetTextSafe(rankLabel, data?.Rank.ToString());
		TextMeshProHelper.SetTextSafe(nameLabel, data?.PlayerFriendlyName);

		if (data != null)
		{
			var focusValue = data.GetPlayerStatFocusValue(playerStatFocus);
			TextMeshProHelper.SetTextSafe(valueLabel, LocalizationUtil.FormatNumber(focusValue));

			var focusAdditionalValue = data.GetPlayerStatFocusAdditionalValue(playerStatFocus);
			additionalValueLabel.enabled = focusAdditionalValue.HasValue;

			if (focusAdditionalValue.HasValue)
			{
				// When both values are zero, a localized placeholder is shown instead of a
				// formatted 0.
				if (focusValue == 0 && focusAdditionalValue == 0)
				{
					TextMeshProHelper.SetTextSafe(additionalValueLabel, "Placeholder_NoValue".Localize());
				}
				else
				{
					TextMeshProHelper.SetTextSafe(additionalValueLabel, LocalizationUtil.FormatNumber(focusAdditionalValue.Value));
				}

			}
		}
		else
		{
			// Padding rows have their value texts set with no text argument.
			TextMeshProHelper.SetTextSafe(valueLabel);
			TextMeshProHelper.SetTextSafe(additionalValueLabel);
		}

		// Only rows with data can be pressed.
		button.interactable = data != null;
	}

	/// <summary>
	/// Compares against the id stored by the last Set, so it must be called after Set.
	/// </summary>
	public void RefreshForPlayer(string playerId)
	{
		SetPlayerRowStyle(playerStats?.PlayerId == playerId);
	}

	void SetPlayerRowStyle(bool isPlayer)
	{
		var fontStyle = isPlayer ? FontStyles.Bold : FontStyles.Normal;
		rankLabel.fontStyle = fontStyle;
		nameLabel.fontStyle = fontStyle;
		valueLabel.fontStyle = fontStyle;
		additionalValueLabel.fontStyle = fontStyle;

		if (isPlayer)
		{
			// Only the local player's row switches to color 2. Other rows keep the alternating
			// color that Set gave them.
			background.SetColor(2, 0f, 0, 0f);
		}
	}

	public bool TryTrigger(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// False for padding rows or a missing button, before the button is even asked.
		return playerStats != null && button != null && button.TryTrigger(triggeredUI, triggeredMappingID);
	}
}
