/// <summary>
/// Wraps IUnifiedContainer over IScreen in a serializable, non-generic class that adds nothing.
/// </summary>
[System.Serializable]
public class IScreenContainer : IUnifiedContainer<IScreen> { }
