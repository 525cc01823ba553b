/*
 * Drives a detail panel for the class option currently picked on a selection screen. A null option
 * shows only the instructions. A random option shows its own title, explanation and icon and hides
 * the progression roots. A real class shows its title, its main or subclass description depending
 * on isSubClass, the level meter, the icon and a card mastery percentage. Mastery visibility
 * combines two flags, one set by Set and one by ToggleProgressionLocked, and is recomputed from
 * both after either call, so the call order does not matter.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ClassProgressInfoUI : MonoBehaviour {

	[SerializeField]
	private bool isSubClass;

	[SerializeField]
	private GameObject instructionsRoot;

	[SerializeField]
	private TMP_Text titleLabel;

	[SerializeField]
	private TMP_Text descriptionLabel;

	[SerializeField]
	private UnityEngine.UI.Image classIcon;

	[SerializeField]
	private ClassLevelMeterUI classLevelMeter;

	[Space]
	[SerializeField]
	private GameObject contentRoot;

	[SerializeField]
	private List<GameObject> classProgressionRoots;

	[SerializeField]
	private GameObject progressionLockedRoot;

	[Space]
	[SerializeField]
	private GameObject cardMasteryRoot;

	[SerializeField]
	private TMP_Text cardMasteryLabel;

	[Space]
	[SerializeField]
	private Sprite randomIconSprite;

	[SerializeField]
	[LocalizedTextKey]
	private string randomTitleKey;

	[SerializeField]
	[LocalizedTextKey]
	private string randomExplanationKey;

	private CanvasGroup canvasGroup;

	private bool cardMasteryUnlocked;

	private bool progressionLocked;

	public void Set(ClassSelectionUI.ClassOptionData classOptionData, SaveManager saveManager) {
		bool hasOption = classOptionData != null;
		this.instructionsRoot.SetActive(!hasOption);
		this.contentRoot.SetActive(hasOption);
		if (!hasOption) {
			return;
		}
		foreach (GameObject progressionRoot in this.classProgressionRoots) {
			progressionRoot.SetActive(!classOptionData.isRandom);
		}
		if (classOptionData.isRandom) {
			this.titleLabel.SetLocKey(this.randomTitleKey);
			this.descriptionLabel.SetLocKey(this.randomExplanationKey);
			this.classIcon.sprite = this.randomIconSprite;
			return;
		}
		ClassData classData = classOptionData.classData;
		this.titleLabel.SetLocKey((classData != null) ? classData.GetTitleKey() : null);
		string key;
		if (!this.isSubClass) {
			if (classData == null) {
				key = null;
			} else {
				key = classData.GetDescriptionKey();
			}
		} else {
			if (classData == null) {
				key = null;
			} else {
				key = classData.GetSubclassDescriptionKey();
			}
		}
		this.descriptionLabel.SetLocKey(key);
		this.classLevelMeter.Set(classData, saveManager);
		this.classIcon.sprite = classData.GetIcon();
		// Mastery unlocks with the first covenant; its root is shown only when this flag is true
		// and progression is not locked.
		this.cardMasteryUnlocked = saveManager.HasUnlockedFirstCovenant();
		this.RefreshCardMasteryVisibility();
		if (this.cardMasteryUnlocked) {
			float classCardWinPercentage = saveManager.GetClassCardWinPercentage(classData);
			TMP_Text masteryLabel = this.cardMasteryLabel.OrNull<TMP_Text>();
			if (masteryLabel == null) {
				return;
			}
			// The win share is turned into a whole percentage before formatting. For example,
			// 0.456 × 100 = 45.6 rounds to 46 and is passed to the localized "PercentFormat"
			// string.
			masteryLabel.SetTextSafe(string.Format(LocalizationExtensions.Localize("PercentFormat", null), Mathf.Round(classCardWinPercentage * 100f)), true);
		}
	}

	/// <summary>
	/// Locking hides the XP meter and mastery and shows the locked root. Unlocking reverses this,
	/// but mastery returns only if Set found it unlocked.
	/// </summary>
	public void ToggleProgressionLocked(bool progressionLocked) {
		this.progressionLocked = progressionLocked;
		this.classLevelMeter.ToggleMeter(!progressionLocked);
		this.progressionLockedRoot.SetActive(progressionLocked);
		this.RefreshCardMasteryVisibility();
	}

	private void RefreshCardMasteryVisibility() {
		GameObject masteryRoot = this.cardMasteryRoot.OrNull<GameObject>();
		if (masteryRoot == null) {
			return;
		}
		masteryRoot.SetActive(this.cardMasteryUnlocked && !this.progressionLocked);
	}
}
