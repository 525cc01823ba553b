/*
 * Wraps a lazily created object pool of card UI instances. InitCardPool must run before spawning
 * or despawning, and any later calls to it are ignored. Spawn and despawn then retrieve instances
 * from that pool and release them back to it.
 */
using LansaLix;
using LansaLix.Logging;
using System;
using UnityEngine;

public class CardPoolUtility
{
    public void InitCardPool(CardUI cardUIPrefab, Action<CardUI> onInstantiate, Transform poolRoot, uint poolMinCount = 1, uint poolGrowSize = 1)
    {
        if (_cardPool != null)
        {
            return;
        }

        // onInstantiate runs inside the factory, so it is applied when the pool creates an
        // instance under poolRoot from the prefab. Setup placed here is therefore applied per
        // created instance.
        _cardPool = new ObjectPool<CardUI>(() =>
        {
            CardUI cardUI = UnityEngine.Object.Instantiate(cardUIPrefab, poolRoot);

            if (cardUI != null && onInstantiate != null)
            {
                onInstantiate(cardUI);
            }

            return cardUI;
        }, poolMinCount, poolGrowSize);
    }

    public CardUI SpawnCardUI()
    {
        if (_cardPool == null)
        {
            Log.Error(LogGroups.Gameplay, "Card pool hasn't been initialized.");
            return null;
        }

        return _cardPool.Retrieve();
    }

    public void DespawnCardUI(CardUI cardUI)
    {
        if (_cardPool == null)
        {
            Log.Error(LogGroups.Gameplay, "Card pool hasn't been initialized.");
            return;
        }

        _cardPool.Release(cardUI);
    }

    public void DespawnAllCardUIs(bool hideAllCards = false)
    {
        if (_cardPool == null)
        {
            Log.Error(LogGroups.Gameplay, "Card pool hasn't been initialized.");
            return;
        }

        if (hideAllCards)
        {
            // Before the bulk release, every instance the pool lists is hidden, made
            // non-interactable and has its card art cleaned up; null entries are skipped.
            foreach (CardUI cardUI in _cardPool.toList)
            {
                cardUI?.SetCardVisibleAndInteractable(false);
                cardUI?.CleanUpCardArtInstance();
            }
        }

        _cardPool.ReleaseAll();
    }

    public bool HasAvailableInstances() => _cardPool.hasAvailableInstances;

    private ObjectPool<CardUI> _cardPool;
}
