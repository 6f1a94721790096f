/*
 * Dialog whose DataContext must be an ImportViewModel. It listens on the default weak-reference
 * messenger and closes with a true DialogResult when its own view model sends an
 * "ExportGroupSources" command, ignoring messages from other senders. A close attempted during an
 * import cancels the import and keeps the window open. The closed handler unregisters the
 * listener.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace Views
{
	public sealed partial class ImportExportPanel : DialogWindowBase
	{
		public ImportExportPanel()
		{
			this.InitializeComponent();
			global::CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<CommandMessage>(global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, new global::CommunityToolkit.Mvvm.Messaging.MessageHandler<object, CommandMessage>(delegate(object recipient, CommandMessage message)
			{
				if (message.GetSender() != base.DataContext)
				{
					return;
				}
				if (message.Command == "ExportGroupSources")
				{
					base.DialogResult = new bool?(true);
				}
			}));
		}

		private ImportViewModel GetViewModel()
		{
			return (ImportViewModel)base.DataContext;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (this.GetViewModel().IsImporting)
			{
				this.GetViewModel().CancelImport();
				e.Cancel = true;
			}
		}

		private void OnClosed(object sender, System.EventArgs e)
		{
			global::CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(this);
		}
	}
}
