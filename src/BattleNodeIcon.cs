/*
 * Shows one of three icon objects for a battle node from two flags, completed and active, plus a
 * hover highlight and an optional selection marker. SetComplete and SetState each store a flag and
 * redraw. Hover is set on its own, and every redraw clears it.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleNodeIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject inactiveIcon;
    [SerializeField]
    private GameObject activeIcon;
    [SerializeField]
    private GameObject completedIcon;
    [SerializeField]
    private GameObject highlight;
    [SerializeField]
    private GameObject selectionIndicator;
    
    private bool complete;
    private bool active;
    
    private void Awake()
    {
        SetSelected(false);
    }

    public void SetComplete(bool complete)
    {
        this.complete = complete;
        Refresh();
    }

    public void SetState(bool enabled)
    {
        active = enabled;
        Refresh();
    }

    private void Refresh()
    {
        completedIcon.SetActive(complete);
        // Completion wins over the active flag: once complete is true only the completed icon
        // shows, whatever active holds.
        activeIcon.SetActive(active && !complete);
        inactiveIcon.SetActive(!active && !complete);
        highlight.SetActive(false);
    }

    public void SetHovered(bool hovered)
    {
        highlight.SetActive(hovered);
    }

    public void SetSelected(bool selected)
    {
        selectionIndicator.OrNull()?.SetActive(selected);
    }

}
