/*
 * Shows one relic entry in the compendium. Set fills in the relic and class icons from the data,
 * and Clear hides the entry and drops the data. SetLocked then tints the icon for relics that are
 * not yet discovered and replaces their tooltip with a "???" entry. That entry's message says
 * which class or class level unlocks the relic.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompendiumRelicUI : RelicTooltipProvider, IDataView<CollectableRelicData>, IDataViewBase
{
	[SerializeField]
	private Image relicIcon;

	[SerializeField]
	private Image classIcon;

	[SerializeField]
	private Color lockedIconColor;

	private static string UNKNOWN_KEY = "Compendium_UnknownItemMessage";

	private static string CLASS_UNLOCK_KEY = "Compendium_LockedItemMessage_Class";

	private static string CLASS_LEVEL_UNLOCK_KEY = "Compendium_LockedItemMessage_ClassLevel";

	public override TooltipSide tooltipSide => TooltipSide.Right;

	public override float tooltipSidePivot => 1f;

	protected override TooltipGenerator.OptionalFlags tooltipFlags => TooltipGenerator.OptionalFlags.MainItem | TooltipGenerator.OptionalFlags.Lore;

	public CollectableRelicData collectableRelicData { get; private set; }

	public void Set(CollectableRelicData data, int index)
	{
		// The data is stored even when it is null, but then the rest is skipped, so the object's
		// visibility and icons are left as they were.
		collectableRelicData = data;
		if (!(data == null))
		{
			base.Set(data, index);
			base.gameObject.SetActive(true);
			relicIcon.sprite = data.GetIcon();
			if ((bool)classIcon)
			{
				Sprite sprite = data.GetLinkedClass()?.GetIcon();
				// The class icon is hidden when the relic has no linked class or that class gives
				// no icon.
				classIcon.gameObject.SetActive(sprite != null);
				classIcon.sprite = sprite;
			}
		}
	}

	public override void Clear()
	{
		base.Clear();
		base.gameObject.SetActive(false);
		collectableRelicData = null;
	}

	/// <summary>
	/// The locked flag only chooses the tooltip message. Only undiscovered relics are tinted and
	/// get a replaced tooltip, so a discovered relic keeps its normal look even when locked.
	/// </summary>
	public void SetLocked(bool locked, bool undiscovered)
	{
		relicIcon.color = (undiscovered ? lockedIconColor : Color.white);
		if (undiscovered)
		{
			tooltips.Clear();
			string message;
			ClassData classData = collectableRelicData?.GetLinkedClass();
			// An unlocked but undiscovered relic, or one with no linked class, gets the generic
			// unknown message.
			if (classData == null || !locked)
			{
				message = UNKNOWN_KEY.Localize();
			}
			else if (collectableRelicData.GetUnlockLevel() >= 2)
			{
				message = string.Format(CLASS_LEVEL_UNLOCK_KEY.Localize(), classData.GetTitle(), collectableRelicData.GetUnlockLevel());
			}
			else
			{
				message = string.Format(CLASS_UNLOCK_KEY.Localize(), classData.GetTitle());
			}
			tooltips.Add(new TooltipContent("???", message, TooltipDesigner.TooltipDesignType.Default));
		}
	}
}
