/*
 * Scales a ScrollRect's scroll sensitivity by the player's scroll sensitivity preference. The
 * value is interpolated between an inspector minimum and the sensitivity authored on the
 * ScrollRect. It is re-applied on each enable and whenever the change signal fires while the
 * component is enabled.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AdjustScrollSensitivity : MonoBehaviour
{
    [SerializeField, Tooltip("As the scroll sensitivity preference setting goes from 1 to 100, the ScrollRect's scroll sensitivity will go from this to its authored value")]
    private float _minSensitivity;
    private float _defaultSensitivity;
    private ScrollRect _scrollRect;

    private void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
        // Captured once in Awake, before this component writes to the ScrollRect, so every later
        // lerp uses the authored value as its upper end rather than a value already overwritten
        // here.
        _defaultSensitivity = _scrollRect.scrollSensitivity;
    }

    private void OnEnable()
    {
        CoreSignals.ScrollSensitivityChanged.AddListener(OnScrollSensitivityChanged);
        // Applied at once, because any change signalled while disabled was not heard.
        OnScrollSensitivityChanged();
    }

    private void OnDisable()
    {
        CoreSignals.ScrollSensitivityChanged.RemoveListener(OnScrollSensitivityChanged);
    }

    private void OnScrollSensitivityChanged()
    {
        // InputManager.ScrollSensitivity is the lerp factor: 0 gives _minSensitivity and 1 gives
        // the authored value. For example, min 5, authored 35 and factor 0.5 give 20. Because the
        // lerp is unclamped, a factor outside 0..1 extrapolates past either end.
        _scrollRect.scrollSensitivity = Mathf.LerpUnclamped(_minSensitivity, _defaultSensitivity, InputManager.ScrollSensitivity);
    }
}
