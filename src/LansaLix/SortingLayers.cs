namespace LansaLix {
    /// <summary>
    /// Backed by uint because some values exceed int.MaxValue, e.g. 3146665781; member order is not
    /// value order.
    /// </summary>
    public enum SortingLayers : uint
    {
        FXBackOfRoom            = 1666408879,
        CharacterBackground     = 374039001,
        CharacterMovingBack     = 112239129,
        Default                 = 0,
        CharacterForeground     = 3146665781,
        FXOnTop                 = 2160929215,
    }

    public static class SortingLayersExtensions
    {
        /// <summary>
        /// The layer's unique ID as Unity's int sortingLayerID; values above int.MaxValue wrap.
        /// </summary>
        public static int LayerID(this SortingLayers layer)
        {
            return unchecked((int)layer);
        }
    }
}
