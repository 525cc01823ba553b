/*
 * Holds two values set once in the constructor; ToString shows them as (Item1, Item2), so 1 and
 * "x" print as (1, x).
 */
namespace LansaLix.Core
{
    /// <summary>
    /// An immutable pair.
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; }
        public T2 Item2 { get; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public override string ToString()
        {
            return $"({Item1}, {Item2})";
        }
    }
}
