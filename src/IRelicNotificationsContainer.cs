/// <summary>
/// Gives IUnifiedContainer of IRelicNotifications a concrete, serializable, non-generic type with
/// nothing added.
/// </summary>
[System.Serializable]
public class IRelicNotificationsContainer : IUnifiedContainer<IRelicNotifications> { }
