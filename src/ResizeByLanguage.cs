using UnityEngine;
using LansaLix;
using I2.Loc;
using DG.Tweening;

/// <summary>
/// Resize a transform based on localization language codes.
/// Uses the <see cref="TransformResizer"/> stored dimensions list, where each entry name is a language code prefix.
/// Like <see cref="LocalizeSprite"/>, more specific entries should be earlier in the list (e.g. zh-hans before zh).
/// The default dimensions are used if no entry matches.
/// </summary>
public class ResizeByLanguage : TransformResizer
{
	
	protected virtual void Start()
	{
		Refresh();

		CoreSignals.LanguageChanged.AddListener(Refresh);
	}

	protected virtual void OnDestroy()
	{
		CoreSignals.LanguageChanged.RemoveListener(Refresh);
	}
	
	[ContextMenu("Refresh")]
	private void Refresh()
	{
		string languageCode = LocalizationManager.CurrentLanguageCode.ToLowerInvariant();

		// The first prefix match wins, so more specific codes must come earlier. A matching name
		// of "zh" placed before "zh-hans" would capture both.
		foreach (var item in storedDimensions)
		{
			// An entry with an empty name matches every language and disables all the entries
			// after it.
			if (languageCode.StartsWith(item.name.ToLowerInvariant()))
			{
				// Zero duration applies the size immediately instead of tweening.
				ApplyDimensions(item, 0f, Ease.Unset, 0f);
				return;
			}
		}

		ApplyDimensions(DEFAULT, 0f, Ease.Unset, 0f);
	}
}
