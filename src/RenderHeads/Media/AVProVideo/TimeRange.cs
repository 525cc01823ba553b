namespace RenderHeads.Media.AVProVideo
{
    // Note: We use a structure rather than a class, because this allows
    // us to avoid heap allocations, because we can return it by value.
    // Note: We use a structure rather than a readonly value in C#7,
    // because that only makes the references readonly, not the values,
    // so you could potentially still modify the array values
    public struct TimeRange
    {
        /// <summary>
        /// The range ends at startTime + duration, e.g. 2 + 3 gives 5.
        /// </summary>
        public float startTime;
        public float duration;
    };
}
