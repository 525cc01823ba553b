/*
 * Builds a tray of card views from a list of CardData. Each instantiated CardUI is paired with a
 * CardState at the same index in two parallel lists. GetUICardState uses that shared index to map
 * a view back to its state. ShowCardsInPool clears and rebuilds the whole tray on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class DraftPoolTrayUI : MonoBehaviour
{
    [SerializeField]
    private Transform contentTransform;
    [SerializeField]
    private GameObject cardPrefab;
    [SerializeField]
    private Vector3 cardLocalScale = Vector3.one;

    private List<CardUI> cards = new List<CardUI>();
    private List<CardState> cardStates = new List<CardState>();

    private void Clear()
    {
        foreach (CardUI c in cards)
        {
            // Object.Destroy removes the objects at the end of the frame, while both lists below
            // are emptied immediately.
            Object.Destroy(c.gameObject);
        }

        cards.Clear();
        cardStates.Clear();
    }

    public void ShowCardsInPool(CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager, RelicManager relicManager, SaveManager saveManager, List<CardData> cardDataPool)
    {
        Clear();

        foreach (var card in cardDataPool)
        {
            //add to UI pool
            var cg = Instantiate(cardPrefab, contentTransform);
            cg.transform.localScale = cardLocalScale;
            var cui = cg.GetComponent<CardUI>();
            // The view and its state are appended in the same iteration, which keeps index i of
            // cards matching index i of cardStates.
            cards.Add(cui);

            //add its state
            CardState cs = new CardState(card, relicManager, saveManager, cardStats != null);
            cardStates.Add(cs);

            //apply
            cui.SetUIState(CardUI.CardUIState.Screen);
            cui.ApplyStateToUI(cs, cardStats, monsterManager, heroManager, relicManager, saveManager, saveManager.GetMastery(cs), cleanupTweens: true);
        }
    }

    public CardState GetUICardState(CardUI cardUI)
    {
        // This is a linear search by reference; it returns null for a view that is not in this
        // tray, including any view from before the last Clear.
        for(int i = 0; i < cards.Count; i++)
        {
            if (cardUI == cards[i])
                return cardStates[i];
        }
        return null;
    }
}
