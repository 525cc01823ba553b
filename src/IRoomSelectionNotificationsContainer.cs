/// <summary>
/// Fixes IUnifiedContainer's type argument to IRoomSelectionNotifications; the serializable class
/// adds no members.
/// </summary>
[System.Serializable]
public class IRoomSelectionNotificationsContainer : IUnifiedContainer<IRoomSelectionNotifications> { }
