/*
 * Displays one card slot in a mastery meter as normal, mastered, blank or hidden, and animates a
 * flip into a new state. Set picks which card image is active and resets the scale.
 * AnimateChangeCoroutine squashes the slot to zero width, calls Set for the new state at that
 * midpoint, then grows the slot back.
 */
using System.Collections;
using LansaLix;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// UI that displays a single card's mastery state
/// </summary>
public class CardMasteryItem : MonoBehaviour, IDataView<CardMasteryItem.State>
{
    public enum State
    {
        NONE = 0, 
        Mastered = 1, 
        Discovered = 2, 
        Undiscovered = 3
    }

    [SerializeField] private Image normalCard = null;
    [SerializeField] private Image masteredCard = null;

    public State CurrentState { get; private set; }

    #region IDataView
    public void Set(State state, int index = 0)
    {
        // NONE hides the slot. Undiscovered keeps the slot active but shows neither card image.
        gameObject.SetActive(state != State.NONE);
        transform.localScale = Vector3.one;

        CurrentState = state;

        normalCard.gameObject.SetActive(state == State.Discovered);
        masteredCard.gameObject.SetActive(state == State.Mastered);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
    #endregion

    public IEnumerator AnimateChangeCoroutine(State toState, BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        float targetScale = 1.25f;
        // The animation has four equal tween phases, e.g. a 1 second timing gives 0.25 s each.
        float duration = timing.changeAnimationDuration / 4f;

        yield return transform.DOScale(targetScale, duration).WaitForCompletion();
        yield return transform.DOScale(new Vector2(0, targetScale), duration).WaitForCompletion();
        changeAppliedCallback?.Invoke(transform.position);
        Set(toState);

        // Set has just reset the scale to one, so the collapsed scale is restored before the slot
        // grows back.
        transform.localScale = new Vector2(0, targetScale);
        yield return transform.DOScale(targetScale, duration).WaitForCompletion();
        yield return transform.DOScale(1, duration).WaitForCompletion();
    }
}
