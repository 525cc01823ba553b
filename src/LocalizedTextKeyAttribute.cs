/*
 * Unity property attribute holding one flag, ShowKeyField, set by its constructor.
 */
using UnityEngine;

public class LocalizedTextKeyAttribute : PropertyAttribute
{
	public bool ShowKeyField { get; private set; }

	public LocalizedTextKeyAttribute(bool showKeyField = false)
	{
		ShowKeyField = showKeyField;
	}
}
