/*
 * A navigation layer that exposes enable, disable and selectable-update signals, and resolves a
 * default selectable. That default is either set at runtime or looked up lazily from an inspector
 * GameObject. Setting a runtime default clears the remembered previous selection and announces the
 * new default through UpdateSelectableSignal.
 */
using LansaLix;
using UnityEngine;

public class BaseNavigationLayer : MonoBehaviour, INavigationLayer
{
    public Signal<INavigationLayer> LayerEnabledSignal { get; } = new Signal<INavigationLayer>();
    public Signal<INavigationLayer> LayerDisabledSignal { get; } = new Signal<INavigationLayer>();
    public Signal<INavigationLayer, IGameUIComponent> UpdateSelectableSignal { get; } = new Signal<INavigationLayer, IGameUIComponent>();
    public IGameUIComponent PreviouslySelectedUI { get; set; }   

    [SerializeField] private GameObject defaultSelectable;
    private IGameUIComponent defaultSelectableComponent;

    public virtual void SetLayerNavigatable(bool navigatable)
    {
        // Virtual, so subclasses can add to the toggling of selectable navigation under this
        // layer's transform.
        InputManager.ToggleSelectableNavigation(transform, navigatable);
    }

    public void SetDefaultGameSelectable(IGameUIComponent selectable)
    {
        defaultSelectableComponent = selectable;
        // Cleared before the dispatch, so listeners see no previous selection alongside the new
        // default.
        PreviouslySelectedUI = null;
        UpdateSelectableSignal.Dispatch(this, selectable);
    }

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // The resolved component is cached in the field. A null result, from an unassigned
        // GameObject or one without IGameUIComponent, is not cached, so the lookup runs again on
        // the next call.
        return defaultSelectableComponent ?? (defaultSelectableComponent = defaultSelectable.OrNull()?.GetComponent<IGameUIComponent>());
    }
}
