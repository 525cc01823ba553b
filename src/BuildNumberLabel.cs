/*
 * Shows the localized build number in a text label, filling it on Start and again whenever the
 * language changes. In the editor the label is set to an empty string instead.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class BuildNumberLabel : MonoBehaviour
{

	private void Awake()
	{
		CoreSignals.LanguageChanged.AddListener(SetText);
	}

	private void OnDestroy()
	{
		CoreSignals.LanguageChanged.RemoveListener(SetText);
	}

	// Start is called before the first frame update
	void Start()
    {
		SetText();
	}

	private void SetText()
	{
		TextMeshProHelper.SetTextSafe(label, Application.isEditor ? "" : string.Format(formatKey.Localize(), AppManager.BuildNumber), true);
	}

	[SerializeField]
	private TMP_Text label;
	[SerializeField]
	[LocalizedTextKey]
	private string formatKey;
}
