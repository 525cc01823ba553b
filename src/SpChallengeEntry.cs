/*
 * Displays one single-player challenge as a list row: its name, description, mutator icons and a
 * win checkmark read from the metagame save. ToggleSelected dims the row and blocks its button to
 * mark the current challenge. Clear hides the row and nulls ChallengeData, which the selection
 * dialog checks before acting on a submit.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpChallengeEntry : MonoBehaviour, IDataView<SpChallengeData, MetagameSaveData>
{
	#region Public Properties

	public SpChallengeData ChallengeData { get; internal set; } = null;

	#endregion

	#region Inspector Variables

	[SerializeField]
	Button button;
	[SerializeField]
	CanvasGroup canvasGroup;
	[SerializeField]
	GameObject normalCheckmark;
	[SerializeField]
	GameObject divineCheckmark;
	[SerializeField]
	TMP_Text nameLabel;
	[SerializeField]
	TMP_Text descriptionLabel;
	[SerializeField]
	LayoutGroup mutatorLayout;

	#endregion

	#region Public Methods

	public void Clear()
	{
		gameObject.SetActive(false);
		ChallengeData = null;
	}

	public void Set(SpChallengeData data, MetagameSaveData metagameSave, int index)
	{
		gameObject.SetActive(true);

		ChallengeData = data;

		bool hasNormalWin = metagameSave.HasCompletedSpChallenge(data.GetID());
		// A divine win counts only while the Hellforged DLC is toggled on in the save.
		bool hasDivineWin = metagameSave.IsDlcToggledOn(DLC.Hellforged) && metagameSave.HasCompletedSpChallengeWithDivineVictory(data.GetID());
		// The normal checkmark hides when the divine one shows, so at most one checkmark is
		// visible.
		normalCheckmark.SetActive(hasNormalWin && !hasDivineWin);
		divineCheckmark.SetActive(hasDivineWin);

		nameLabel.SetLocKey(data.GetNameKey());
		descriptionLabel.SetLocKey(data.GetDescriptionKey());

		// Mutators are cast to RelicData so the row can reuse RelicIconUI views; a null mutator
		// list stays null.
		List<RelicData> mutatorRelics = data.GetMutators()?.Select(m => (RelicData)m).ToList();
		var mutators = GameObjectUtil.PopulateViewList<RelicData, RelicIconUI>(mutatorLayout, mutatorRelics);
		mutators.ForEach(ui => ui.SetStatusEffectManager(StatusEffectManager.Instance));
	}

	public void ToggleSelected(bool selected)
    {
		if (button)
        {
			button.interactable = !selected;
        }
		if (canvasGroup)
        {
			// A selected row is half transparent and its button is not interactable.
			canvasGroup.alpha = selected ? 0.5f : 1f;
        }
    }

	#endregion
}
