/*
 * Sets the assigned CanvasScaler's reference resolution to the large value in Large mode and to
 * the default value in every other mode, so the whole canvas rescales.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScaleCanvasScaleSwapper : UIScaleSwapper
{
    [SerializeField] private CanvasScaler canvasScaler;
    [SerializeField] private Vector2 defaultResolution;
    [SerializeField] private Vector2 largeResolution;
    
    public override void SetUIScaleMode(PreferencesManager.UIScaleMode uiScaleMode)
    {
        Vector2 referenceResolution = uiScaleMode == PreferencesManager.UIScaleMode.Large ? largeResolution : defaultResolution;
        canvasScaler.referenceResolution = referenceResolution;
    }
}
