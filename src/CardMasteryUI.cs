/*
 * Fills a fixed pool of card views with a sample of the given cards, highest rarity first, and
 * tweens those views in or out. Set groups the cards by rarity and walks RARITY_ORDER from
 * Champion down to Starter. Within each rarity it draws cards at random into the next free CardUI,
 * then hides the unused views and shows how many cards got no view. The tween methods act on
 * whichever views Set left active, so Set must run before JoinTweenInToSequence.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;

public class CardMasteryUI : MonoBehaviour
{
    [SerializeField]
    private LayoutGroupReplacementElement cardLayoutGroup;

    [SerializeField]
    private List<CardUI> cardUIs;

    [SerializeField]
    private TMP_Text moreCardsLabel;

    [SerializeField, LocalizedTextKey]
    private string moreCardsFormatKey;

    [SerializeField]
    private TMP_Text headerLabel;

    [SerializeField, LocalizedTextKey]
    private string masteryKey;

    [SerializeField, LocalizedTextKey]
    private string divineMasteryKey;

    /// <summary>
    /// Reused between calls: it is cleared at the start of each Set, and cards are removed from its
    /// lists as they are placed in views.
    /// </summary>
    private Dictionary<CollectableRarity, List<CardData>> cardsByRarity = new Dictionary<CollectableRarity, List<CardData>>();

    /// <summary>
    /// Display priority. A card whose rarity is not in this list is never shown, but it still
    /// counts in cards.Count, which drives the overflow label.
    /// </summary>
    private readonly List<CollectableRarity> RARITY_ORDER = new List<CollectableRarity>
    {
        CollectableRarity.Champion,
        CollectableRarity.Rare,
        CollectableRarity.Uncommon,
        CollectableRarity.Common,
        CollectableRarity.Starter,
    };

    public void Set(List<CardData> cards, SaveManager saveManager, bool useDivineText)
    {
        // With no cards the whole panel is hidden and the card views are left as they were.
        if (cards.IsNullOrEmpty())
        {
            gameObject.SetActive(false);
            return;
        }

        var newMasteryKey = useDivineText ? divineMasteryKey : masteryKey;
        headerLabel.text = newMasteryKey.Localize();

        gameObject.SetActive(true);
        cardLayoutGroup.EnableLayoutGroup();

        cardsByRarity.Clear();
        foreach (var card in cards)
        {
            // Groups each card under its rarity so each rarity can be drained in RARITY_ORDER
            // below.
            cardsByRarity.Add(card.GetRarity(), card);
        }

        int uiIndex = 0;
        foreach (var current in RARITY_ORDER)
        {
            if (cardsByRarity.TryGetValue(current, out var cards2))
            {
                if (cards2.IsNullOrEmpty())
                {
                    continue;
                }

                // Stops when this rarity runs out or every view is filled. RandomElement uses the
                // non-deterministic stream, so the order within one rarity can differ between
                // calls.
                while (!cards2.IsNullOrEmpty() && cardUIs.HasIndex(uiIndex))
                {
                    var cardData = cards2.RandomElement(RngId.NonDeterministic);
                    cards2.Remove(cardData);

                    RelicManager statusEffectManager = null;
                    // The preview card state is built without relic or save managers; only the
                    // mastery lookup below uses saveManager.
                    var cardState = new CardState(cardData, statusEffectManager, (SaveManager)null, true);
                    var masteryType = saveManager.GetMastery(cardData);

                    var stateParams = new CardUI.StateParams()
                    {
                        uiState = CardUI.CardUIState.Screen,
                        cardState = cardState,
                        masteryType = masteryType,
                        saveManager = saveManager
                    };
                    cardUIs[uiIndex].ApplyStateToUI(stateParams);
                    cardUIs[uiIndex].gameObject.SetActive(true);

                    uiIndex++;
                }
            }

            // Once all views are used, lower rarities are skipped.
            if (!cardUIs.HasIndex(uiIndex))
            {
                break;
            }
        }

        // Hides every view not filled by this call, including views shown by an earlier, larger
        // set.
        while (uiIndex < cardUIs.Count)
        {
            cardUIs[uiIndex].gameObject.SetActive(false);
            uiIndex++;
        }

        // Example: 7 cards and 5 views show the label with 2. With 5 or fewer cards the label is
        // hidden.
        moreCardsLabel.gameObject.SetActive(cards.Count > cardUIs.Count);
        if (moreCardsLabel.gameObject.activeSelf)
        {
            moreCardsLabel.SetText(moreCardsFormatKey.Localize(new LocalizedInteger(cards.Count - cardUIs.Count)));
        }
    }
    
    /// <summary>
    /// Staggers active cards by half the duration each. With a duration of 0.4 and three active
    /// cards, they start at 0, 0.2 and 0.4, and the label fades in at 0.6. Insert places each tween
    /// at its own start time, independent of what else the sequence already holds.
    /// </summary>
    public void JoinTweenInToSequence(Sequence sequence, float duration)
    {
        var wait = 0f;
        for (int i = 0; i < cardUIs.Count; i++)
        {
            var card = cardUIs[i];
            if (card.gameObject.activeSelf)
            {
                card.transform.SetSiblingIndex(i); // reset in-case card was hovered and towards the end
                card.transform.SetScale(0, 0);
                var tween = card.transform.DOScale(1, duration).SetEase(Ease.OutBack);
                // Curved text is redrawn on every tween step so it follows the changing scale.
                tween.OnUpdate(() => { card.ForceCurvedTextRedraw(); });

                sequence.Insert(wait, tween);
                wait += (duration / 2f);
                
            }
        }

        // dont alter the width/height, otherwise it will trigger layout group recalculation
        moreCardsLabel.color = moreCardsLabel.color.SetAlpha(0);
        sequence.Insert(wait, moreCardsLabel.DOFade(1, duration).SetEase(Ease.InCubic));
    }

    /// <summary>
    /// Squashes every view, active or not, to zero width while keeping its height. Join runs all of
    /// them in parallel with the sequence's last appended tween.
    /// </summary>
    public void JoinTweenOutToSequence(Sequence sequence, float duration)
    {
        foreach (var card in cardUIs)
        {
            sequence.Join(card.transform.DOScale(new Vector2(0, 1), duration).SetEase(Ease.InCubic));
        }
    }
}
