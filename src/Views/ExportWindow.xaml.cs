/*
 * Export dialog window that creates its own ExportReportViewModel and listens on the
 * weak-reference messenger for two message types. It acts only on messages whose payload or tag is
 * that view model. A tagged close message closes the window. A named completion message may show a
 * task dialog offering to open the exported file; it stores the "don't show again" choice on the
 * view model and returns the yes/no answer through the message's callback. Closing while an export
 * runs cancels the export and keeps the window open, and the closed handler drops both messenger
 * registrations.
 */
using Ookii.Dialogs.Wpf;
using CommunityToolkit.Mvvm.Messaging;
using System;
using PermissionsReporter.Core.Utility;

namespace Views
{
    public sealed partial class ExportWindow : ChromeWindow
    {
        /// <summary>
        /// Incoming tags and names are lowercased before they are compared with these values, so a
        /// match needs these loaded strings to be lowercase as well.
        /// </summary>
        private static readonly string MESSAGE_CLOSE = ResourceStringLoader.GetString(401198786);
        private static readonly string MESSAGE_IMPORT_COMPLETE = ResourceStringLoader.GetString(401198774);

        public ExportWindow()
        {
            InitializeComponent();
            DataContext = new ExportReportViewModel();
            // Forces a fresh layout measure once the native window handle has been created.
            SourceInitialized += (x, y) => this.InvalidateMeasure();

            WeakReferenceMessenger.Default.Register<TaggedValue>(this, Message_DataCancel);
            WeakReferenceMessenger.Default.Register<NamedCallback>(this, Message_MessageDialog);
        }

        private ExportReportViewModel GetViewModel()
        {
            return (ExportReportViewModel)DataContext;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close attempt during an export cancels the export and keeps the window open, so
            // the view model can finish cancelling first.
            if (GetViewModel().IsExporting)
            {
                GetViewModel().CancelExportAndClose();
                e.Cancel = true;
            }

            // This runs on every close attempt, including one that was just cancelled above.
            GetViewModel().LoadLastConfigQuietly();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Undoes both registrations made in the constructor, so a closed window no longer
            // receives messages.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private void Message_DataCancel(object sender, TaggedValue aMessage)
        {
            // Reference comparison: messages raised by any other view model instance are ignored.
            if (aMessage.GetPayload() != DataContext)
            {
                return;
            }

            if (aMessage.Tag.ToLower() == MESSAGE_CLOSE)
            {
                LanguageUtils.IgnoreErrors(Close);
            }
        }

        private void Message_MessageDialog(object sender, NamedCallback aMessage)
        {
            if (aMessage.Tag != DataContext)
            {
                return;
            }

            if (aMessage.GetName().ToLower() == MESSAGE_IMPORT_COMPLETE)
            {
                // The prompt appears only if the user has not opted out and the export was not
                // cancelled.
                if (GetViewModel().PromptOpenExportFile && !GetViewModel().IsCancelled)
                {
                    using (TaskDialog dialog = new TaskDialog())
                    {
                        dialog.Width = 250;
                        dialog.CenterParent = true;
                        dialog.WindowTitle = PermissionsReporter.Strings.ExportStrings.ExportCompleteTitle;
                        dialog.MainInstruction = PermissionsReporter.Strings.ExportStrings.ExportCompleteInstruction;
                        dialog.Content = PermissionsReporter.Strings.ExportStrings.OpenExportedFilePrompt;
                        dialog.MainIcon = TaskDialogIcon.Information;
                        dialog.VerificationText = PermissionsReporter.Strings.CommonStrings.DontShowAgain;
                        // A reference to the Yes button is kept so that the returned button can be
                        // compared to it by reference.
                        TaskDialogButton yesButton = new TaskDialogButton(ButtonType.Yes);
                        dialog.Buttons.Add(yesButton);
                        dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));

                        TaskDialogButton result = dialog.ShowDialog(this);

                        // Ticking the verification box turns off this prompt for later exports.
                        GetViewModel().PromptOpenExportFile = !dialog.IsVerificationChecked;
                        // Sends back a single boolean: true only when Yes was clicked, and false
                        // for No or for dismissing the dialog.
                        aMessage.Cast([result == yesButton]);
                    }
                }
            }
        }
    }
}
