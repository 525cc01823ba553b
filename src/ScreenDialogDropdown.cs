using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Pick-one panel inside a ScreenDialog: a dropdown of options and a confirm button. Setup fills
/// the options and the action run on confirm; the action reads the choice through
/// GetCurrentOption and usually hides the panel.
/// </summary>
public class ScreenDialogDropdown : MonoBehaviour
{
    [SerializeField]
    private GameUISelectableDropdown dropdown = null;

    [SerializeField]
    private GameUISelectableButton confirmButton = null;

    private List<string> options = new List<string>();
    private int currentIndex = -1;
    private Action confirmAction;

    private void Awake()
    {
        dropdown.optionChosenSignal.AddListener(HandleOptionChosen);
        confirmButton.onClick.AddListener(Confirm);
    }

    private void OnDestroy()
    {
        dropdown.optionChosenSignal.RemoveListener(HandleOptionChosen);
        confirmButton.onClick.RemoveListener(Confirm);
    }

    /// <summary>
    /// Replaces the options and the confirm action. The first option starts selected.
    /// </summary>
    public void Setup(List<string> options, Action onConfirm)
    {
        this.options = new List<string>(options ?? new List<string>());
        confirmAction = onConfirm;
        dropdown.SetOptions(this.options);
        currentIndex = this.options.Count > 0 ? 0 : -1;
        if (currentIndex >= 0)
        {
            dropdown.SetIndex(currentIndex);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        dropdown.Close();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Drops the pending confirm action and hides the panel, so nothing runs for this setup.
    /// </summary>
    public void Cancel()
    {
        confirmAction = null;
        Hide();
    }

    /// <summary>
    /// The selected option, or an empty string when there are no options.
    /// </summary>
    public string GetCurrentOption()
    {
        if (currentIndex < 0 || currentIndex >= options.Count)
        {
            return string.Empty;
        }
        return options[currentIndex];
    }

    private void HandleOptionChosen(int index, string option)
    {
        // The dropdown reports -1 for a label that is not one of its entries; the text decides
        // then.
        currentIndex = index >= 0 ? index : options.IndexOf(option);
    }

    private void Confirm()
    {
        confirmAction?.Invoke();
    }
}
