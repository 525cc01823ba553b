/*
 * Displays one summarized card entry: its title, a count label, and icons for the upgrades that
 * ask to be shown. The card state and locked flag are kept as public properties so other code,
 * such as the summary preview, can read what this row shows. Clear hides the row and drops the
 * card state.
 */
using LansaLix;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardSummaryItem : MonoBehaviour, IDataView<CardSummaryItem.Data> 
{
	public struct Data
    {
        public CardState cardState;
        public int count;
        public bool locked;
    }

    [SerializeField] private Image bg;
    [SerializeField] private TMP_Text nameLabel;
    [SerializeField] private TMP_Text countLabel;
    [SerializeField] private LayoutGroup upgradesLayout;

    [SerializeField, LocalizedTextKey] private string countFormatKey;

    private IGameUIComponent _selectableUI;

    public IGameUIComponent SelectableUI => _selectableUI ?? (_selectableUI = GetComponent<IGameUIComponent>());
    public CardState cardState { get; private set; }
    public bool locked { get; private set; }

    public void Set(Data data, int index)
    {
        gameObject.SetActive(true);
        
        cardState = data.cardState;
        locked = data.locked;

        TextMeshProHelper.SetTextSafe(nameLabel, data.cardState.GetTitle());

        // The count appears only for duplicates. A count of 3 shows the formatted label, while 1
        // or 0 hides it.
        countLabel.gameObject.SetActive(data.count > 1);
        if(data.count > 1)
        {
            TextMeshProHelper.SetTextSafe(countLabel, string.Format(countFormatKey.Localize(), data.count));
        }

        var stateModifiers = data.cardState.GetCardStateModifiers();
        // Null modifiers or a null upgrade list leave this null, and the empty check below treats
        // that the same as no upgrades.
        var activeUpgradeIcons = stateModifiers?.GetCardUpgrades()?.Where(upgrade => upgrade.ShouldShowIcon()).Select(upgrade => upgrade.GetUpgradeIcon()).ToList();
        bool cardHasUpgrades = !activeUpgradeIcons.IsNullOrEmpty();
        upgradesLayout.gameObject.SetActive(cardHasUpgrades);

        if(cardHasUpgrades)
        {
            upgradesLayout.PopulateViewList<Sprite, SettableImage>(activeUpgradeIcons);
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        cardState = null;
    }
}
