/*
 * Toggle(true) calls Open and Toggle(false) calls Close; by default these just activate or
 * deactivate the page's object, and there is no default selectable.
 */
using LansaLix;
using UnityEngine;

public class CompendiumPage : MonoBehaviour
{
	public virtual IGameUIComponent GetDefaultGameUISelectable()
	{
		return null;
	}

	public void Toggle(bool open)
	{
		if (open)
		{
			Open();
		}
		else
		{
			Close();
		}
	}

	public virtual void Open()
	{
		base.gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		base.gameObject.SetActive(false);
	}
}
