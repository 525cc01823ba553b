using System;
using UnityEngine;

/// <summary>
/// The saved state of the run's random streams (one per RngId), so a continued run draws the
/// same numbers it would have drawn. Per stream: the seed it got for the current map node, the
/// seed it runs on now (the node seed, or one derived from it by RandomManager.ResetRng), and
/// how many numbers it has drawn since.
/// </summary>
[Serializable]
public class RandomState
{
    [SerializeField]
    private int seed;
    [SerializeField]
    private int nodeIndex;
    [SerializeField]
    private int[] nodeSeeds = new int[0];
    [SerializeField]
    private int[] streamSeeds = new int[0];
    [SerializeField]
    private int[] drawCounts = new int[0];

    /// <summary>
    /// An empty state, filled in when a save is read.
    /// </summary>
    public RandomState()
    {
    }

    /// <summary>
    /// A fresh state for a run with the given seed: every stream starts from its own seed derived
    /// from it.
    /// </summary>
    public RandomState(int seed)
    {
        this.seed = seed;
        nodeIndex = 0;
        EnsureStreams();
        for (int i = 0; i < StreamCount; ++i)
        {
            nodeSeeds[i] = RandomManager.Mix(seed, i, 0);
            streamSeeds[i] = nodeSeeds[i];
            drawCounts[i] = 0;
        }
    }

    internal static readonly int StreamCount = GetStreamCount();

    internal int Seed => seed;

    internal int NodeIndex
    {
        get { return nodeIndex; }
        set { nodeIndex = value; }
    }

    internal int GetNodeSeed(RngId rngId)
    {
        EnsureStreams();
        return nodeSeeds[(int)rngId];
    }

    /// <summary>
    /// Starts the stream on a new node seed.
    /// </summary>
    internal void SetNodeSeed(RngId rngId, int nodeSeed)
    {
        EnsureStreams();
        nodeSeeds[(int)rngId] = nodeSeed;
        streamSeeds[(int)rngId] = nodeSeed;
        drawCounts[(int)rngId] = 0;
    }

    /// <summary>
    /// Restarts the stream on a seed of its own, keeping its node seed.
    /// </summary>
    internal void SetStreamSeed(RngId rngId, int streamSeed)
    {
        EnsureStreams();
        streamSeeds[(int)rngId] = streamSeed;
        drawCounts[(int)rngId] = 0;
    }

    /// <summary>
    /// The stream's seed and the number of its next draw, counting the draw as made.
    /// </summary>
    internal void TakeDraw(RngId rngId, out int streamSeed, out int drawIndex)
    {
        EnsureStreams();
        streamSeed = streamSeeds[(int)rngId];
        drawIndex = drawCounts[(int)rngId]++;
    }

    internal RandomState Copy()
    {
        EnsureStreams();
        return new RandomState
        {
            seed = seed,
            nodeIndex = nodeIndex,
            nodeSeeds = (int[])nodeSeeds.Clone(),
            streamSeeds = (int[])streamSeeds.Clone(),
            drawCounts = (int[])drawCounts.Clone(),
        };
    }

    /// <summary>
    /// A state read from an older save may hold fewer streams than RngId now has; the missing
    /// ones start from the run seed.
    /// </summary>
    private void EnsureStreams()
    {
        int count = StreamCount;
        if (nodeSeeds != null && streamSeeds != null && drawCounts != null
            && nodeSeeds.Length >= count && streamSeeds.Length >= count && drawCounts.Length >= count)
        {
            return;
        }

        int[] oldNodeSeeds = nodeSeeds ?? new int[0];
        int[] oldStreamSeeds = streamSeeds ?? new int[0];
        int[] oldDrawCounts = drawCounts ?? new int[0];
        nodeSeeds = new int[count];
        streamSeeds = new int[count];
        drawCounts = new int[count];
        for (int i = 0; i < count; ++i)
        {
            nodeSeeds[i] = i < oldNodeSeeds.Length ? oldNodeSeeds[i] : RandomManager.Mix(seed, i, nodeIndex);
            streamSeeds[i] = i < oldStreamSeeds.Length ? oldStreamSeeds[i] : nodeSeeds[i];
            drawCounts[i] = i < oldDrawCounts.Length ? oldDrawCounts[i] : 0;
        }
    }

    private static int GetStreamCount()
    {
        int max = 0;
        foreach (RngId rngId in Enum.GetValues(typeof(RngId)))
        {
            max = Math.Max(max, (int)rngId);
        }
        return max + 1;
    }
}
