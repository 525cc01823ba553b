/*
 * Drives the end-turn button. SetActive toggles interactability and Active, and SetEnergy records
 * whether energy has reached zero. RefreshHighlight then pulses the highlight only when the button
 * is both active and out of energy; otherwise it stops the tween and resets the scale.
 */
using LansaLix;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class EndTurnUI : MonoBehaviour, IGameUISubComponent
{
    private const float TWEEN_HIGHLIGHT_DURATION = 0.75f;
    [SerializeField] private Image highlight;

    private GameUISelectableButton button;
    private CanvasGroup canvasGroup;
    private bool outOfEnergy = false;
    
    /// <summary>
    /// The button component is fetched lazily and cached on first access.
    /// </summary>
    public GameUISelectableButton Button => button ?? (button = GetComponent<GameUISelectableButton>());
    public bool Active { get; private set; }

    private void OnDestroy()
    {
        // Killing with false stops tweens on the transform without jumping them to their end
        // values.
        highlight.transform.DOKill(false);
    }

    public void SetEnergy(int newEnergy)
    {
        outOfEnergy = newEnergy == 0;
        RefreshHighlight();
    }

    public void SetActive(bool active)
    {
        bool stateMatches = true;
        // If something else has changed interactable, stateMatches becomes false and skips the
        // early return, so the button is resynced even when Active already equals the request.
        if (Button)
            stateMatches = Button.interactable == active;
        
        if (active == Active && stateMatches)
            return;

        if (Button)
            Button.interactable = active;

        Active = active;
        
        RefreshHighlight();
    }

    private void RefreshHighlight()
    {
        bool showHighlight = Active && outOfEnergy;
        highlight.gameObject.SetActive(showHighlight);
        
        if (showHighlight)
        {
            highlight.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            // The highlight pulses from 0.7 to 1 over 0.75 seconds, and -1 loops with Yoyo repeats
            // that back and forth endlessly.
            highlight.transform.DOScale(1f, TWEEN_HIGHLIGHT_DURATION).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            highlight.transform.DOKill(false);
            highlight.transform.localScale = Vector3.one;
        }
    }
}
