/*
 * Shows one class row: its icon plus one ChampionOptionButton per serialized slot, each given its
 * slot position as the champion index.
 */
using DG.Tweening;
using LansaLix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChampionOptionUI : MonoBehaviour, IDataView<ClassData, SaveManager>
{
	[SerializeField] private TransformResizer transformResizer;
	[SerializeField] private Image classIcon;
	[SerializeField] private List<ChampionOptionButton> championButtons;

	public void Set(ClassData classData, SaveManager saveManager, int index)
	{
		gameObject.SetActive(true);

		classIcon.sprite = classData.GetIcon();

		// Odd list indices use the resizer's alternative dimensions, applied instantly with zero
		// duration; when there is no resizer this step is skipped.
		transformResizer.OrNull()?.ApplyAlternativeDimensions(index % 2 > 0, 0f, Ease.Unset);

        for(var i = 0; i < championButtons.Count; i++)
        {
             championButtons[i].Set(classData, i, saveManager);
        }
    }

	public void Clear()
	{
		gameObject.SetActive(false);
	}
}
