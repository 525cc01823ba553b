/*
 * Fills a class info panel (title, description, subclass description, icon) from a ClassData and
 * toggles a highlight colour. Each serialized reference is checked before use, so any label, icon
 * or swapper left unassigned is skipped.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClassInfoUI : MonoBehaviour {

	[SerializeField]
	private TMP_Text titleLabel;

	[SerializeField]
	private TMP_Text descriptionLabel;

	[SerializeField]
	private TMP_Text subclassDescriptionLabel;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private ColorSwapper highlightColorSwapper;

	[Space]
	[SerializeField]
	[LocalizedTextKey]
	private string titleFormatKey;

	public void SetClass(ClassData currentClass) {
		if (currentClass == null) {
			return;
		}
		// When the format key has a translation, the class title is inserted into that localized
		// format. Otherwise the label is bound to the class's own title key.
		if (titleFormatKey.HasTranslation()) {
			TMP_Text component = titleLabel.OrNull<TMP_Text>();
			if (component != null) {
				component.SetTextSafe(string.Format(titleFormatKey.Localize(), currentClass.GetTitle()), true);
			}
		} else {
			TMP_Text component2 = titleLabel.OrNull<TMP_Text>();
			if (component2 != null) {
				component2.SetLocKey(currentClass.GetTitleKey());
			}
		}
		TMP_Text component3 = descriptionLabel.OrNull<TMP_Text>();
		if (component3 != null) {
			component3.SetLocKey(currentClass.GetDescriptionKey());
		}
		TMP_Text component4 = subclassDescriptionLabel.OrNull<TMP_Text>();
		if (component4 != null) {
			component4.SetLocKey(currentClass.GetSubclassDescriptionKey());
		}
		if (icon) {
			icon.sprite = currentClass.GetIcon();
		}
	}

	public void SetHighlight(bool highlighted, float duration = 0f) {
		// The duration and an OutBack ease go to the swapper. The call is skipped when OrNull
		// yields null.
		this.highlightColorSwapper.OrNull<ColorSwapper>()?.SetAlternativeColor(highlighted, duration, Ease.OutBack, 0f);
	}
}
