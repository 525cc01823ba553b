/*
 * Fills a generic reward view from a RewardData: the sprite, the title, the description and a
 * tooltip built from that description. A null RewardData hides the view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RewardIconUI : MonoBehaviour, IDataView<RewardData>
{
	public Image Icon { get { return icon; } }

	[SerializeField]
	private Image icon = default;
	[FormerlySerializedAs("label")]
	[SerializeField]
	private TMP_Text titleLabel = default;
	[SerializeField]
	private TMP_Text descriptionLabel = default;
	[SerializeField]
	private TooltipProviderComponent tooltipProvider = default;

	public void Set(RewardData data, int index = 0)
	{
		if (data == null)
		{
			Clear();
			return;
		}

		this.gameObject.SetActive(true);

		if (icon)
		{
			icon.sprite = data.RewardSprite;
			// Hides the icon object when the reward has no sprite.
			icon.gameObject.SetActive(icon.sprite != null);

			if (icon.sprite != null && !(data is UnitSynthesisRewardData)) // UnitsSynthesisRewardData uses RewardIconUI for the 5-in-a-row display. It doesn't want to resize it's parent.
			{
				icon.SetNativeSize();
			}
		} 
		titleLabel.OrNull()?.SetTextSafe(data.RewardTitle);
		descriptionLabel.OrNull()?.SetTextSafe(data.RewardDescription);

		// The tooltip list is cleared on every Set so an earlier description cannot linger. An
		// empty description leaves no tooltip at all.
		if (tooltipProvider)
		{
			tooltipProvider.ClearTooltips();
			if (!string.IsNullOrEmpty(data.RewardDescription))
				tooltipProvider.AddTooltip(new TooltipContent(title: null, body: data.RewardDescription));
		}
	}

	public void Clear()
	{
		this.gameObject.SetActive(false);
	}
}
