/// <summary>
/// Binds IUnifiedContainer to IDeckNotifications in a serializable class with an empty body.
/// </summary>
[System.Serializable]
public class IDeckNotificationsContainer : IUnifiedContainer<IDeckNotifications> { }
