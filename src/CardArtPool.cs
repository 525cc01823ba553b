using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Keeps one pool per card art prefab, keyed by prefab name, so prefabs sharing a name share a
/// pool.
/// </summary>
public sealed class CardArtPool
{
	// Public API

	public CardArtPool(string debugName, Transform parentTransform)
	{
		_parentTransform = parentTransform;
		_debugName = debugName;
	}

	/// <summary>
	/// Ensures at least one pooled instance for each card's art prefab; cards with no prefab are
	/// skipped.
	/// </summary>
	public void ReserveCards(List<CardState> cards)
	{
		foreach (CardState card in cards)
		{
			GameObject cardArtPrefab = card.GetCardArtPrefabVariant();
			if (cardArtPrefab != null && GetPoolSize(cardArtPrefab) == 0)
			{
				Reserve(cardArtPrefab, 1);
			}
		}
	}

	public void Reserve(GameObject cardArtPrefab, int numToAdd)
	{
		if (numToAdd < 1)
		{
			// If 0, we don't need to allocate the prefab 
			// If < 0, invalid arguemnt
			return;
		}

		// Create the pool if it doesn't exist; otherwise we end up with
		// an empty pool, which is fine.
		var pool = GetOrCreatePool(cardArtPrefab);
		// Target size is the current size plus numToAdd; stops with an error if the pool cannot
		// grow.
		var countRemaining = pool.size + numToAdd;
		while (pool.size < countRemaining)
		{
			var numAdded = pool.Reserve();
			if (numAdded < 1)
			{
				Log.Error(LogGroups.Engine, $"CardArtPool.Reserve: CardArtPool {_debugName}, pool {cardArtPrefab.name}: Unable to reserve any more instances.  Pool size {pool.size}.");
				break;
			}
		}
	}

	/// <summary>
	/// Creates the pool on first use, so retrieving never needs a prior Reserve.
	/// </summary>
	public GameObject Retrieve(GameObject cardArtPrefab)
	{
		var pool = GetOrCreatePool(cardArtPrefab);
		return pool.Retrieve();
	}

	/// <summary>
	/// A missing pool reports 0 and is not created.
	/// </summary>
	public int GetPoolSize(GameObject cardArtPrefab)
	{
		if (!_cardArtPrefabPools.TryGetValue(GetKey(cardArtPrefab), out var poolSize))
		{
			return 0;
		}
		return poolSize.size;
	}

	// Returns true if it was able to release the instance; false otherwise
	// If your pool contains the instance you're trying to release, and you get a False
	// out of this, it means you previously released it and someone else has taken it.
	// Also, this method *can* return false without logging an error.
	public bool Release(GameObject cardArtInst)
	{
		if (cardArtInst == null)
		{
			return false;
		}

		// Searches every pool, since an instance carries no key back to its prefab.
		foreach (var pool in _cardArtPrefabPools.Values)
		{
			if (pool.Contains(cardArtInst))
			{
				// Depending on who put it in the pool and who releases it, the inst
				// might still have some parent set, so we set it to parentTransform.
				cardArtInst.transform.SetParent(_parentTransform);

				pool.Release(cardArtInst);
				return true;
			}
		}

		Log.Error(LogGroups.Engine, $"CardArtPool.Release: Card art instance {cardArtInst} not found in CardArtPool {_debugName}");
		return false;
	}

	public void DestroyAll()
	{
		foreach (var pool in _cardArtPrefabPools.Values)
		{
			// Instances still in use are only warned about before everything is destroyed.
			if (pool.numInstancesInUse > 0)
			{
				Log.Warning(LogGroups.Engine, $"CardArtPool.DestroyAll: CardArtPool {_debugName} pool {pool.toList[0].name} has {pool.numInstancesInUse} outstanding instances.");
			}
			pool.DestroyAll(CardUI.DestroyCardArtInstance);
		}
		// Pools are dropped as well, so later calls start with new pools.
		_cardArtPrefabPools.Clear();
	}

	// Private

	private Dictionary<string, ObjectPool<GameObject>> _cardArtPrefabPools = new Dictionary<string, ObjectPool<GameObject>>();
	private Transform _parentTransform;
	private string _debugName;

	private static string GetKey(GameObject cardArtPrefab)
	{
		return cardArtPrefab.name;
	}

	private ObjectPool<GameObject> GetOrCreatePool(GameObject cardArtPrefab)
	{
		var key = GetKey(cardArtPrefab);
		if (!_cardArtPrefabPools.TryGetValue(key, out var pool))
		{
			// New instances are created under the pool's parent transform.
			pool = new(() => CardUI.CreateCardArtInstance(cardArtPrefab, _parentTransform), 1u, 1u);
			_cardArtPrefabPools.Add(key, pool);
		}
		return pool;
	}
}
