/// <summary>
/// Closes IUnifiedContainer over ICharacterNotifications as a serializable, non-generic class
/// adding no members.
/// </summary>
[System.Serializable]
public class ICharacterNotificationsContainer : IUnifiedContainer<ICharacterNotifications> { }
