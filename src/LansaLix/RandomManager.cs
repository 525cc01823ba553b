using System;
using LansaLix.Logging;

/// <summary>
/// The game's random numbers, drawn from separate streams named by RngId so that a run replays
/// the same way from its seed. Deterministic streams live in the run's RandomState (saved with
/// the run): a number is a hash of the stream's current seed and the count of its draws, so the
/// saved state is enough to resume exactly. AdvanceToNextNode gives the per-node streams new seeds
/// drawn from the Master stream; ResetRng restarts a resetable stream on a seed derived from its
/// node seed and an offset, so the same offset gives the same numbers within a node.
/// NonDeterministic and BattleTest draw from an unseeded generator. While the save manager is in
/// preview mode, draws come from a copy of the state, so previews leave the run's numbers alone.
/// </summary>
public static class RandomManager
{
    private static readonly object _lock = new object();
    private static readonly Random _unseeded = new Random();
    private static RandomState _state;
    private static RandomState _previewState;
    private static SaveManager _saveManager;

    public static void Init(RandomState state, SaveManager saveManager)
    {
        lock (_lock)
        {
            _state = state ?? new RandomState(Environment.TickCount);
            _previewState = null;
            _saveManager = saveManager;
        }
        Log.Verbose(LogGroups.Determinism, $"RandomManager.Init: seed {_state.Seed}, node {_state.NodeIndex}");
    }

    /// <summary>
    /// An int from min (inclusive) to max (exclusive); min when max &lt;= min.
    /// </summary>
    public static int Range(int min, int max, RngId rngId)
    {
        if (max <= min)
        {
            return min;
        }

        int result;
        if (!rngId.IsDeterministic() || rngId.IsReserved())
        {
            WarnIfReserved(rngId);
            lock (_lock)
            {
                result = _unseeded.Next(min, max);
            }
            return result;
        }

        ulong span = (ulong)((long)max - min);
        uint value = Draw(rngId, out int drawIndex);
        result = (int)(min + (long)(value % span));
        LogDraw(rngId, drawIndex, $"Range({min}, {max}) = {result}");
        return result;
    }

    /// <summary>
    /// A float from min to max, both inclusive.
    /// </summary>
    public static float Range(float min, float max, RngId rngId)
    {
        double unit;
        if (!rngId.IsDeterministic() || rngId.IsReserved())
        {
            WarnIfReserved(rngId);
            lock (_lock)
            {
                unit = _unseeded.NextDouble();
            }
            return (float)(min + (max - min) * unit);
        }

        uint value = Draw(rngId, out int drawIndex);
        unit = value / (double)uint.MaxValue;
        float result = (float)(min + (max - min) * unit);
        LogDraw(rngId, drawIndex, $"Range({min}, {max}) = {result}");
        return result;
    }

    /// <summary>
    /// Moves the run's streams to the next map node: each per-node stream gets a new seed from the
    /// Master stream and starts its count again.
    /// </summary>
    public static void AdvanceToNextNode()
    {
        int nodeIndex;
        lock (_lock)
        {
            RandomState state = GetActiveState();
            state.NodeIndex = state.NodeIndex + 1;
            nodeIndex = state.NodeIndex;
            state.TakeDraw(RngId.Master, out int masterSeed, out int masterDraw);
            int nodeSeed = (int)Hash(masterSeed, masterDraw);
            foreach (RngId rngId in Enum.GetValues(typeof(RngId)))
            {
                if (rngId.IsAdvanceNode())
                {
                    state.SetNodeSeed(rngId, Mix(nodeSeed, (int)rngId, nodeIndex));
                }
            }
        }
        Log.Verbose(LogGroups.Determinism, $"RandomManager.AdvanceToNextNode: node {nodeIndex}");
    }

    /// <summary>
    /// Restarts a resetable stream (Rewards, Spawning, StoryEvents) on a seed derived from its node
    /// seed and the offset.
    /// </summary>
    public static void ResetRng(RngId rngId, int offset)
    {
        if (!rngId.IsResetable())
        {
            Log.Error(LogGroups.Determinism, $"RandomManager.ResetRng: {rngId} cannot be reset");
            return;
        }

        lock (_lock)
        {
            RandomState state = GetActiveState();
            state.SetStreamSeed(rngId, Mix(state.GetNodeSeed(rngId), offset, (int)rngId));
        }
        if (rngId.IsDebugLog())
        {
            Log.Verbose(LogGroups.Determinism, $"RandomManager.ResetRng: {rngId} offset {offset}");
        }
    }

    /// <summary>
    /// The offset for the next roll of a merchant good: it counts the good's rolls within the
    /// current node, so each purchase of the same good rolls differently.
    /// </summary>
    public static int IncrMerchantGoodOffset(MerchantGoodState merchantGood)
    {
        int nodeSeed;
        lock (_lock)
        {
            nodeSeed = GetActiveState().GetNodeSeed(RngId.Merchant);
        }
        int rollCount = merchantGood.IncrNumRngOffers(nodeSeed);
        string goodId = merchantGood.RewardData != null ? merchantGood.RewardData.GetID() : string.Empty;
        return Mix(GetMurmurHash(goodId), rollCount, (int)RngId.Merchant);
    }

    /// <summary>
    /// MurmurHash3 (x86, 32-bit, seed 0) of the string's UTF-8 bytes.
    /// </summary>
    public static int GetMurmurHash(string text)
    {
        byte[] data = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        const uint c1 = 0xcc9e2d51;
        const uint c2 = 0x1b873593;
        uint h = 0;
        int blocks = data.Length / 4;

        for (int i = 0; i < blocks; ++i)
        {
            uint k = (uint)(data[i * 4] | data[i * 4 + 1] << 8 | data[i * 4 + 2] << 16 | data[i * 4 + 3] << 24);
            k *= c1;
            k = RotateLeft(k, 15);
            k *= c2;
            h ^= k;
            h = RotateLeft(h, 13);
            h = h * 5 + 0xe6546b64;
        }

        int tail = blocks * 4;
        uint k1 = 0;
        switch (data.Length & 3)
        {
            case 3:
                k1 ^= (uint)data[tail + 2] << 16;
                goto case 2;
            case 2:
                k1 ^= (uint)data[tail + 1] << 8;
                goto case 1;
            case 1:
                k1 ^= data[tail];
                k1 *= c1;
                k1 = RotateLeft(k1, 15);
                k1 *= c2;
                h ^= k1;
                break;
        }

        h ^= (uint)data.Length;
        return (int)FinalMix(h);
    }

    /// <summary>
    /// Combines three numbers into a well spread seed.
    /// </summary>
    internal static int Mix(int a, int b, int c)
    {
        return (int)Hash((int)Hash(a, b), c);
    }

    private static uint Draw(RngId rngId, out int drawIndex)
    {
        lock (_lock)
        {
            GetActiveState().TakeDraw(rngId, out int streamSeed, out drawIndex);
            return Hash(streamSeed, drawIndex);
        }
    }

    /// <summary>
    /// Before Init (outside a run) the streams run on a state seeded from the clock.
    /// </summary>
    private static RandomState GetActiveState()
    {
        if (_state == null)
        {
            _state = new RandomState(Environment.TickCount);
        }

        if (_saveManager != null && _saveManager.PreviewMode)
        {
            if (_previewState == null)
            {
                _previewState = _state.Copy();
            }
            return _previewState;
        }

        _previewState = null;
        return _state;
    }

    // SplitMix64 finalizer over the seed and index.
    private static uint Hash(int seed, int index)
    {
        ulong z = ((ulong)(uint)seed << 32 | (uint)index) + 0x9E3779B97F4A7C15UL;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        z ^= z >> 31;
        return (uint)(z >> 32);
    }

    private static uint RotateLeft(uint value, int count)
    {
        return (value << count) | (value >> (32 - count));
    }

    private static uint FinalMix(uint h)
    {
        h ^= h >> 16;
        h *= 0x85ebca6b;
        h ^= h >> 13;
        h *= 0xc2b2ae35;
        h ^= h >> 16;
        return h;
    }

    private static void WarnIfReserved(RngId rngId)
    {
        if (rngId.IsReserved())
        {
            Log.Error(LogGroups.Determinism, $"RandomManager: {rngId} is reserved for the manager; an unseeded number is used");
        }
    }

    private static void LogDraw(RngId rngId, int drawIndex, string description)
    {
        if (rngId.IsDebugLog() && Log.IsVerboseEnabled(LogGroups.Determinism))
        {
            Log.Verbose(LogGroups.Determinism, $"Rng {rngId} #{drawIndex}: {description}");
        }
    }
}
