/*
 * Shows how far a run has progressed as a number with a map, battle or out-of-ring icon. The value
 * comes either from the save data or from another player's presence event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RunDistanceDisplay : MonoBehaviour
{
    [SerializeField] private Image mapIcon;
    [SerializeField] private Image battleIcon;
    [SerializeField] private Image tldIcon;
    [SerializeField] private TMP_Text label;
    
    [Space, SerializeField] TooltipProviderComponent tooltipProvider;

    [SerializeField, LocalizedTextKey] string distanceTooltipTitleKey;
    [SerializeField, LocalizedTextKey] string distanceTooltipContentKey;


    public void Refresh(SaveManager saveManager)
    {
        var gameSequence = saveManager.GetGameSequence();
        // These three game sequences count as being in battle, and every other sequence counts as
        // being on the map.
        bool inBattle = gameSequence == SaveData.GameSequence.BattleIntro ||
                              gameSequence == SaveData.GameSequence.InBattle ||
                              gameSequence == SaveData.GameSequence.BattlePostCombatRewards;

        Set(saveManager.GetDisplayDistance(), inBattle);
    }

    public void Set(int distance, bool inBattle)
    {
        mapIcon.enabled = !inBattle;
        battleIcon.enabled = inBattle;
        tldIcon.enabled = false;

        // Distances of 10 or more switch to the out-of-ring icon, and GetDistanceTitle returns an
        // empty label for them.
        if (IsOutOfRing(distance))
        {
            mapIcon.enabled = false;
            battleIcon.enabled = false;
            tldIcon.enabled = true;
        }

        TextMeshProHelper.SetTextSafe(label, GetDistanceTitle(distance));

        if (tooltipProvider != null)
        {
            tooltipProvider.ClearTooltips();

            // For distance 3, the region key is "MapRegion_Name3". Its localized text is placed
            // into the localized title format.
            var regionNameKey = string.Format("MapRegion_Name{0}", distance);
            var title = string.Format(distanceTooltipTitleKey.Localize(), regionNameKey.Localize());
            var content = distanceTooltipContentKey.Localize();
            tooltipProvider.AddTooltip(new TooltipContent(title, content));
        }
    }

    public void SetFromPresenceEvent(int battleIndex, PubSubPresence.PresenceEvent presenceEvent)
    {
        bool onMap = battleIndex == -1 ||
                     presenceEvent == PubSubPresence.PresenceEvent.BattleEnd ||
                     presenceEvent == PubSubPresence.PresenceEvent.MapChoice;

        // A GameOver event leaves both icons as they were.
        if (presenceEvent != PubSubPresence.PresenceEvent.GameOver)
        {
            mapIcon.enabled = onMap;
            battleIcon.enabled = !onMap;
        }

        // Converts the 0-based index into the displayed number. A BattleStart at index 2 shows 3,
        // a BattleEnd at index 2 shows 4, and index -1 shows 1.
        var displayBattle = battleIndex + 1;

        // This check uses the raw battleIndex, while the label check uses the adjusted number. So
        // index 8 on the map keeps its icon but gets an empty label, because it displays 10.
        if (IsOutOfRing(battleIndex))
        {
            mapIcon.enabled = false;
            battleIcon.enabled = false;
        }

        if (onMap)
        {
            displayBattle++;
        }

        TextMeshProHelper.SetTextSafe(label, GetDistanceTitle(displayBattle));
    }

    private string GetDistanceTitle(int ringIndex)
    {
        if (IsOutOfRing(ringIndex))
        {
            return string.Empty;
        }
        return LocalizationUtil.FormatNumber(ringIndex);
    }

    private bool IsOutOfRing(int ringIndex)
    {
        return ringIndex >= 10;
    }
}
