/*
 * Base for map node buttons that forwards UI select and deselect events to an overridable
 * SetSelected. It wraps the sibling GameUISelectableButton, fetched on first use and cached, for
 * interactivity and navigation changes.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public abstract class MapNodeUIBase : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    private GameUISelectableButton _button;
    public GameUISelectableButton button
    {
        get
        {
            return _button ?? (_button = GetComponent<GameUISelectableButton>());
        }
    }

    protected virtual void SetButtonInteractable(bool interactable)
    {
        button.interactable = interactable;
    }
    
    public virtual void ToggleNavigation(bool navigatable)
    {
        button.ToggleNavigation(navigatable);
    }

    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }

    /// <summary>
    /// Does nothing by default; subclasses show their own selection visuals.
    /// </summary>
    protected virtual void SetSelected(bool selected)
    {
    }
}
