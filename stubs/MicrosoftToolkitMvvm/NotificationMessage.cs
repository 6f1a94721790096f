// Stand-in for Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage: a plain message (sender,
// notification text) sent through CommunityToolkit.Mvvm's WeakReferenceMessenger.
namespace Microsoft.Toolkit.Mvvm.Messaging.Messages;

/// <summary>
/// Tells recipients that something happened. Recipients usually compare Sender with their own
/// DataContext and switch on Notification.
/// </summary>
public class NotificationMessage
{
    public NotificationMessage(object sender, string notification)
    {
        Sender = sender;
        Notification = notification;
    }

    public object Sender { get; }

    public string Notification { get; }
}
