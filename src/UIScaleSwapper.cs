/*
 * Base for components that restyle themselves according to the UI scale mode. With autoRefresh on,
 * enabling the component applies the current mode and subscribes to changes, and disabling it
 * unsubscribes. Subclasses override SetUIScaleMode.
 */
using UnityEngine;

public class UIScaleSwapper : MonoBehaviour
{
    [SerializeField] private bool autoRefresh = false;

    public void OnEnable()
    {
        if (autoRefresh)
        {
            SetUIScaleMode(PreferencesManager.Instance.GetUIScaleMode());
            PreferencesManager.Instance?.uiScaleModeChanged.AddListener(HandleUIScaleModeChanged);
        }
    }

    public void OnDisable()
    {
        PreferencesManager.Instance?.uiScaleModeChanged.RemoveListener(HandleUIScaleModeChanged);
    }
    
    private void HandleUIScaleModeChanged(PreferencesManager.UIScaleMode uiScaleMode)
    {
        // Ignores change events that arrive while this object is destroyed or inactive.
        if (!GameObjectUtil.IsDestroyedOrInactive(this))
        {
            SetUIScaleMode(uiScaleMode);    
        }
    }

    public virtual void SetUIScaleMode(PreferencesManager.UIScaleMode uiScaleMode)
    {
    }
}
