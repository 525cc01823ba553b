/*
 * Editor-creatable asset grouping a champion's card, starter card, upgrade tree, icon and
 * selection cue name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Hades/ChampionData",order = 2103)]
public class ChampionData: ScriptableObject {
    public CardData championCardData;
    public CardData starterCardData;
    public CardUpgradeTreeData upgradeTree;
    public Sprite championIcon;
    public string championSelectedCue;
}
