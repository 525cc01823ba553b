/*
 * Shows a placeholder for a card the player cannot see yet, along with a tooltip explaining why.
 * Set sets the lock icon, label and tooltip text, then picks a silhouette from the card's type and
 * rarity and shows the class icon when the card has a linked class. The tooltip list is replaced
 * with exactly one entry on each call and is always enabled on the right side.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LockedCardUI : MonoBehaviour, ITooltipProvider
{
	private static string UNKNOWN_TITLE_KEY = "Compendium_UnknownCardTitle";

	private static string UNKNOWN_MESSAGE_KEY = "Compendium_UnknownCardMessage";

	private static string LOCKED_TITLE_KEY = "Compendium_LockedCardTitle";

	private static string LOCKED_LEVEL_MESSAGE_KEY = "Compendium_LockedCardMessage_Level";

	private static string LOCKED_CLASS_MESSAGE_KEY = "Compendium_LockedCardMessage_Class";

	private static string LOCKED_LABEL_KEY = "Compendium_LockedCardLabel";

	private static string UNKNOWN_LABEL_KEY = "Compendium_UnknownCardLabel";

	private static string CLASSLESS_KEY = "NonClass";

	[SerializeField]
	private Image cardBackground;

	[SerializeField]
	private GameObject classIconRoot;

	[SerializeField]
	private Image classIcon;

	[SerializeField]
	private Image lockIcon;

	[SerializeField]
	private TMP_Text lockLabel;

	[Space]
	[SerializeField]
	private Sprite lockedSprite;

	[SerializeField]
	private Sprite undiscoveredSprite;

	[Space]
	[SerializeField]
	private Sprite commonUnitSilhouette;

	[SerializeField]
	private Sprite rareUnitSilhouette;

	[SerializeField]
	private Sprite commonSpellSilhouette;

	[SerializeField]
	private Sprite rareSpellSilhouette;

	private IGameUIComponent _selectableUI;

	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();

	public Signal clearTooltipsSignal { get; private set; } = new Signal();

	public bool tooltipsEnabled => true;

	public TooltipSide tooltipSide => TooltipSide.Right;

	public float tooltipSidePivot => 0.5f;

	public float tooltipDelay => 0f;

	public IGameUIComponent SelectableUI => _selectableUI ?? (_selectableUI = GetComponent<IGameUIComponent>());

	public void Set(CardData data, bool unlocked)
	{
		base.gameObject.SetActive(value: true);
		ClassData linkedClass = data.GetLinkedClass();
		string header;
		string content;
		// The card is shown as undiscovered rather than locked when it has no linked class or is
		// already unlocked. The title uses the class title, or the localized "NonClass" text when
		// there is no class.
		if (linkedClass == null || unlocked)
		{
			header = string.Format(UNKNOWN_TITLE_KEY.Localize(), linkedClass?.GetTitle() ?? CLASSLESS_KEY.Localize());
			content = UNKNOWN_MESSAGE_KEY.Localize();
			if ((bool)lockIcon)
			{
				lockIcon.sprite = undiscoveredSprite;
			}
			if ((bool)lockLabel)
			{
				TextMeshProHelper.SetTextSafe(lockLabel, UNKNOWN_LABEL_KEY.Localize());
			}
		}
		else if (data.GetUnlockLevel() >= 2)
		{
			header = string.Format(LOCKED_TITLE_KEY.Localize(), linkedClass.GetTitle());
			content = string.Format(LOCKED_LEVEL_MESSAGE_KEY.Localize(), linkedClass.GetTitle(), data.GetUnlockLevel());
			if ((bool)lockIcon)
			{
				lockIcon.sprite = lockedSprite;
			}
			if ((bool)lockLabel)
			{
				TextMeshProHelper.SetTextSafe(lockLabel, LOCKED_LABEL_KEY.Localize());
			}
		}
		else
		{
			header = string.Format(LOCKED_TITLE_KEY.Localize(), linkedClass.GetTitle());
			content = string.Format(LOCKED_CLASS_MESSAGE_KEY.Localize(), linkedClass.GetTitle());
			if ((bool)lockIcon)
			{
				lockIcon.sprite = lockedSprite;
			}
			if ((bool)lockLabel)
			{
				TextMeshProHelper.SetTextSafe(lockLabel, LOCKED_LABEL_KEY.Localize());
			}
		}
		tooltips.Clear();
		tooltips.Add(new TooltipContent(header, content));
		if ((bool)cardBackground)
		{
			// Champion cards share the rare silhouette with Rare cards. Every non-spell card type
			// gets a unit silhouette.
			bool useRareSilhouette = data.GetRarity() == CollectableRarity.Rare || data.GetRarity() == CollectableRarity.Champion;
			if (data.GetCardType() == CardType.Spell)
			{
				cardBackground.sprite = (useRareSilhouette ? rareSpellSilhouette : commonSpellSilhouette);
			}
			else
			{
				cardBackground.sprite = (useRareSilhouette ? rareUnitSilhouette : commonUnitSilhouette);
			}
		}
		// With no linked class, the icon root is hidden and the class icon's sprite is set to
		// null.
		classIconRoot?.SetActive(linkedClass != null);
		if ((bool)classIcon)
		{
			classIcon.sprite = linkedClass?.GetIconSilhouette();
		}
	}

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}
}
