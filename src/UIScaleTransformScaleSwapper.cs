/*
 * Scales this object uniformly in x and y, keeping z at 1, by the large or default factor. Both
 * factors default to 1, so an unset factor changes nothing.
 */
using UnityEngine;

public class UIScaleTransformScaleSwapper : UIScaleSwapper
{
    [SerializeField] private float defaultScale = 1f;
    [SerializeField] private float largeScale = 1f;
    
    public override void SetUIScaleMode(PreferencesManager.UIScaleMode uiScaleMode)
    {
        float scale = uiScaleMode == PreferencesManager.UIScaleMode.Large ? largeScale : defaultScale;
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}
