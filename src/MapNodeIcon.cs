/*
 * Visual for a map node that picks one of four icon objects from the enabled and visited flags and
 * switches the enabled effects and particle emission. It passes hover, selection and freeze states
 * on to animators and an indicator. SetState reapplies the stored hover flag after swapping icons,
 * so the newly shown icon's animator matches the current hover.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapNodeIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject enabledFxRoot;
    [SerializeField]
    private GameObject iconSprite_Enabled;
    [SerializeField]
    private GameObject iconSprite_Visited_Enabled;
    [SerializeField]
    private GameObject iconSprite_Visited_Disabled;
    [SerializeField]
    private GameObject iconSprite_Disabled;
    [SerializeField]
    private GameObject selectedIndicator;
    [SerializeField]
    private Animator frozenAnimator;
    [SerializeField]
    private ParticleSystem[] enabledEmittingParticles;

    private Animator enabledAnimator;
    private Animator visitedEnabledAnimator;
    private bool hovered = false;
    
    private void Awake()
    {
        SetSelected(false);
    }

    public void SetState(bool enabled, bool visited)
    {
        // The effects root and emission stay on only for a node that is enabled and not yet
        // visited.
        EnableFX(enabled && !visited);
        if (!enabled)
        {
            // A disabled node falls back to the plain disabled icon when no visited-disabled icon
            // is assigned.
            if (visited && iconSprite_Visited_Disabled)
            {
                ShowIcon(iconSprite_Visited_Disabled);
            }
            else
            {
                ShowIcon(iconSprite_Disabled);
            }
        }
        else
        {
            if (visited)
            {
                if (iconSprite_Visited_Enabled)
                {
                    ShowIcon(iconSprite_Visited_Enabled);
                }
                else
                {
                    // With no visited-enabled icon the enabled icon is reused, and particle
                    // emission is switched back on after EnableFX above turned it off.
                    ShowIcon(iconSprite_Enabled);
                    EnableFXEmission();
                }
            }
            else
            {
                ShowIcon(iconSprite_Enabled);
            }
        }

        SetHovered(hovered);
    }

    public void SetHovered(bool hovered)
    {
        this.hovered = hovered;

        // Only the animator of an icon that is currently shown is updated; each animator is looked
        // up once and then cached.
        if (iconSprite_Enabled && iconSprite_Enabled.gameObject.activeSelf)
        {
            enabledAnimator = enabledAnimator ?? iconSprite_Enabled.GetComponent<Animator>();
            enabledAnimator.SetBool("Hovered", hovered);
        }

        if (iconSprite_Visited_Enabled && iconSprite_Visited_Enabled.gameObject.activeSelf)
        {
            visitedEnabledAnimator = visitedEnabledAnimator ?? iconSprite_Visited_Enabled.GetComponent<Animator>().OrNull();
            visitedEnabledAnimator?.SetBool("Hovered", hovered);
        }
    }

    public void SetSelected(bool selected)
    {
        selectedIndicator.OrNull()?.SetActive(selected);
    }

    public void SetFrozen(bool frozen, float transitionDuration = 0f)
    {
        // The Unfreeze trigger fires only when thawing with a positive duration; a zero duration
        // just clears the Frozen flag.
        if (!frozen && transitionDuration > 0f)
        {
            frozenAnimator.SetTrigger("Unfreeze");
        }
        frozenAnimator.SetBool("Frozen", frozen);
    }

    /// <summary>
    /// Hides every icon slot before showing the requested one, so at most one icon object is left
    /// active.
    /// </summary>
    private void ShowIcon(GameObject icon)
    {
        iconSprite_Enabled.OrNull()?.SetActive(false);
        iconSprite_Visited_Enabled.OrNull()?.SetActive(false);
        iconSprite_Visited_Disabled.OrNull()?.SetActive(false);
        iconSprite_Disabled.OrNull()?.SetActive(false);
        icon.OrNull()?.SetActive(true);
    }

    public void HideEnabledFX()
    {
        EnableFX(false);
    }

    private void EnableFX(bool enabled = true)
    {
        enabledFxRoot.SetActive(enabled);
        EnableFXEmission(enabled);
    }

    private void EnableFXEmission(bool enabled = true)
    {
        foreach (var particles in enabledEmittingParticles)
        {
            var emission = particles.emission;
            emission.enabled = enabled;
        }
    }
}
