using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Weighted random draw: each item holds some tickets, and GetNext picks an item with a chance
    /// proportional to its tickets, using the given random stream so draws are deterministic per
    /// seed. Drawing does not use up tickets; RemoveTickets takes an item out.
    /// </summary>
    public class LotteryBucket<T>
    {
        private struct Entry
        {
            public T item;
            public int tickets;
        }

        private readonly RngId _rngId;
        private readonly List<Entry> _entries = new List<Entry>();
        private int _totalTickets;

        public LotteryBucket(RngId rngId)
        {
            _rngId = rngId;
        }

        public bool IsEmpty()
        {
            return _totalTickets <= 0;
        }

        /// <summary>
        /// Gives the item more tickets; items are kept in the order first added. Zero or fewer
        /// tickets add nothing.
        /// </summary>
        public void AddTickets(T item, int count)
        {
            if (count <= 0) {
                return;
            }

            int index = IndexOf(item);
            if (index >= 0) {
                Entry entry = _entries[index];
                entry.tickets += count;
                _entries[index] = entry;
            }
            else {
                _entries.Add(new Entry { item = item, tickets = count });
            }
            _totalTickets += count;
        }

        /// <summary>
        /// Takes the item and all its tickets out of the draw.
        /// </summary>
        public void RemoveTickets(T item)
        {
            int index = IndexOf(item);
            if (index >= 0) {
                _totalTickets -= _entries[index].tickets;
                _entries.RemoveAt(index);
            }
        }

        /// <summary>
        /// Draws one item; default(T) when the bucket is empty.
        /// </summary>
        public T GetNext()
        {
            if (IsEmpty()) {
                return default(T);
            }

            int ticket = RandomManager.Range(0, _totalTickets, _rngId);
            for (int i = 0; i < _entries.Count; ++i) {
                if (ticket < _entries[i].tickets) {
                    return _entries[i].item;
                }
                ticket -= _entries[i].tickets;
            }
            // Only reached if the random stream returned a value out of range.
            return _entries[_entries.Count - 1].item;
        }

        private int IndexOf(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < _entries.Count; ++i) {
                if (comparer.Equals(_entries[i].item, item)) {
                    return i;
                }
            }
            return -1;
        }
    }
}
