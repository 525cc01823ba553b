/*
 * Controls the look of one main menu entry: its button, label and notification icon, whose fades
 * run as DOTween tweens. Select hides label and icon instantly and fires the button animator;
 * Deselect fades them out over time; ResetButton kills running tweens and restores full visibility
 * and interactivity. OnDestroy kills tweens still bound to the label or icon.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class MainMenuButton : MonoBehaviour
{
    [SerializeField]
    private GameUISelectableButton button;
    public GameUISelectableButton Button
    {
        get
        {
            return button;
        }
    }

    [SerializeField]
    private TextMeshProUGUI label;
    public TextMeshProUGUI Label
    {
        get
        {
            return label;
        }
    }

    [SerializeField]
    private Image notification;

    private void OnDestroy()
    {
        label.OrNull()?.DOKill();
        notification.OrNull()?.DOKill();
    }

    public void ResetButton()
    {
        if (button)
        {
            button.gameObject.SetActive(true);
            button.interactable = true;
        }

        if (label)
        {
            // Tweens are killed before alpha is restored so a running fade cannot overwrite it
            // afterwards.
            label.DOKill();
            label.alpha = 1f;
        }

        if (notification)
        {
            notification.DOKill();
            notification.color = notification.color.SetAlpha(1f);
        }
    }

    public void Select()
    {
        button.OrNull()?.animator?.SetTrigger("Selected");

        if (label)
        {
            label.alpha = 0f;
        }

        if (notification)
        {
            notification.color = notification.color.SetAlpha(0f);
        }
    }

    public void Deselect(float fadeTime)
    {
        // The icon only fades alongside a label; with no label, the button object is hidden
        // instead of faded.
        if (label)
        {
            label.DOFade(0f, fadeTime);
            notification.OrNull()?.DOFade(0f, fadeTime);
        }
        else
        {
            button.OrNull()?.gameObject.SetActive(false);
        }
    }

    public void EnableNotification(bool enable)
    {
        notification.OrNull()?.gameObject.SetActive(enable);
    }
}
