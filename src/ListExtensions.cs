using System.Collections.Generic;
public static class ListExtensions
{
    /// <summary>
    /// Shuffles in place from the last slot down, swapping each slot with an index drawn from the
    /// rngId stream.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, RngId rngId)
    {
        int length = list.Count;
        // Lists with zero or one element are left unchanged.
        while (length > 1)
        {
            length--;
            int index = RandomManager.Range(0, length + 1, rngId);
            T value = list[index];
            list[index] = list[length];
            list[length] = value;
        }
    }

}
