/// <summary>
/// The kind of a popup message: an error (something the player can't do) or a notification.
/// </summary>
public enum PopupMessageType
{
    Notification,
    Error
}
