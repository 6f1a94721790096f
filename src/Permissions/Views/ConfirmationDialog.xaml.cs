/*
 * Shows a confirmation window backed by its own view model and ends it with a true dialog result
 * when that view model broadcasts one particular notification.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;

namespace Permissions.Views;

public sealed partial class ConfirmationDialog : Window
{
	public ConfirmationDialog(bool isClone = false)
	{
		InitializeComponent();
		WeakReferenceMessenger.Default.Register<NotificationMessage>(this, new MessageHandler<object, NotificationMessage>(OnNotificationMessage));
		((FrameworkElement)this).DataContext = new ConfirmationViewModel(isClone);
	}

	private void OnClosed(object sender, EventArgs e)
	{
		WeakReferenceMessenger.Default.UnregisterAll(this);
	}

	private void OnNotificationMessage(object recipient, NotificationMessage message)
	{
		// Messages from any sender other than this window's own view model are ignored, since the
		// default messenger delivers each broadcast to every registered recipient.
		if (message.Sender != base.DataContext)
		{
			return;
		}
		if (message.Notification == StringTable.ber(-1439021480))
		{
			base.DialogResult = true;
		}
	}
}
