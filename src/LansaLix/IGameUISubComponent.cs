namespace LansaLix
{
    /// <summary>
    /// Marks the component that owns a selectable UI element's content (a card, a button, a room).
    /// A selectable looks for it on its children, then its parents, and hands it out through
    /// IGameUIComponent.GetUISubComponent.
    /// </summary>
    public interface IGameUISubComponent
    {
    }
}
