using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A reward pool asset seen through the pool interface, so code holding a pool asset by its own
/// type can hand it to code that takes any pool of T: (Pool&lt;EnhancerData&gt;)enhancerPoolAsset.
/// The asset must implement PoolRewardData.IRewardPool&lt;T&gt;; casting another asset throws
/// InvalidCastException, as any bad cast does, and a null asset gives null.
/// </summary>
public sealed class Pool<T> : PoolRewardData.IRewardPool<T> where T : GameData, IUnlockableData, IHasRarity
{
    private readonly PoolRewardData.IRewardPool<T> _source;

    public Pool(PoolRewardData.IRewardPool<T> source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
    }

    public List<T> GetFilteredChoices(PoolRewardData.RandomChoiceData randomChoiceData = null)
    {
        return _source.GetFilteredChoices(randomChoiceData);
    }

    public List<T> GetAllChoices()
    {
        return _source.GetAllChoices();
    }

    public static explicit operator Pool<T>(ScriptableObject poolAsset)
    {
        if (poolAsset == null) {
            return null;
        }
        if (poolAsset is PoolRewardData.IRewardPool<T> source) {
            return new Pool<T>(source);
        }
        throw new InvalidCastException($"{poolAsset.GetType().Name} is not a pool of {typeof(T).Name}");
    }
}
