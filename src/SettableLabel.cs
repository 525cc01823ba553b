/*
 * Text view that shows itself when set and hides on Clear; plain strings are wrapped in
 * TextInLanguage, whose language is applied to the label before its text, which may be a
 * localization key.
 */
using TMPro;
using UnityEngine;

public class SettableLabel : MonoBehaviour, IDataView<string>, IDataViewBase, IDataView<TextInLanguage>
{
	[SerializeField]
	private TMP_Text label;

	public TextInLanguage content { get; private set; }

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}

	public void Set(string data, int index = 0)
	{
		Set(new TextInLanguage(data), index);
	}

	public void Set(TextInLanguage data, int index = 0)
	{
		base.gameObject.SetActive(value: true);
		content = data;
		label.SetOverrideLanguage(data.language);
		label.SetTextOrLocKey(data.text);
	}
}
