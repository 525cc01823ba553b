/*
 * One champion slot for a class. Set stores the class and champion index and shows the champion
 * icon. It shows the button only when the champion is unlocked or has any discovered upgrade, and
 * otherwise shows the locked panel. WasTriggered lets the owning screen match input against this
 * button.
 */
using UnityEngine;
using LansaLix;
using UnityEngine.UI;
using TMPro;

public class ChampionOptionButton : MonoBehaviour
{
    [SerializeField] private GameUISelectableButton button;
    [SerializeField] private Image highlight;
    [SerializeField] private Image championImage;
    [SerializeField] private GameObject lockedRoot;

    public ClassData classData { get; private set; }
    public int championIndex { get; private set; }
    public GameUISelectableButton Button { get { return button; } }

    public void Set(ClassData classData, int championIndex, SaveManager saveManager)
    {
        gameObject.SetActive(true);
        this.classData = classData;
        this.championIndex = championIndex;

        championImage.sprite = classData.GetChampionIcon(championIndex);

        // A champion with any discovered upgrade is treated as unlocked, even when the save
        // manager reports it as locked.
        var isUnlocked = saveManager.IsUnlocked(classData, championIndex) || HasAnyDiscoveredUpgrades(classData, championIndex, saveManager);
        button.gameObject.SetActive(isUnlocked);
        lockedRoot.SetActive(!isUnlocked);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        classData = null;
    }

    public void SetSelected(bool selected)
    {
        // Activated marks the chosen champion, and the highlight image follows the same flag.
        button.SetState((selected ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled), false);
        highlight.enabled = selected;
    }

    public bool WasTriggered(IGameUIComponent triggeredUI)
    {
        if(triggeredUI != null && triggeredUI.IsGameUIComponent(button)) return true;
        return false;
    }

    private static bool HasAnyDiscoveredUpgrades(ClassData classData, int championIndex, SaveManager saveManager)
    {
        // Returns false when the champion has no upgrade tree, and returns true at the first
        // discovered upgrade found across all of its trees.
        var lockedTree = classData.GetUpgradeTree(championIndex);
        if(lockedTree == null) return false;
        foreach(var upgradeTree in lockedTree.GetUpgradeTrees())
        {
            foreach(var upgrade in upgradeTree.GetCardUpgrades())
            {
                if(saveManager.GetMetagameSave().HasDiscoveredChampionUpgrade(upgrade)) return true;
            }
        }
        return false;
    }
}
