using UnityEngine;

/// <summary>
/// Marks the animated part of a card art variant. CardUI.GetArtAreaAnimator finds it among the art
/// instance's children so callers can reach the art's animation.
/// </summary>
public class AnimateCardEffects : MonoBehaviour
{
}
