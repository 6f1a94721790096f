/*
 * Asks for a permissions report name. The box is pre-filled with a suggested name. Clicking OK
 * stores the trimmed text, records it as the last used name and closes the dialog with a true
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Permissions.Views
{
    public sealed partial class TextInputDialog : Window
    {
        private string inputValue;

        public TextInputDialog()
        {
            this.InitializeComponent();

            InputTextBox.Text = DialogState.GetNewPermissionsReportName();
            InputTextBox.Focus();
            // Until OK is clicked, GetValue returns an empty string, and it still does after a
            // cancel.
            SetValue(String.Empty);
        }

        public string GetValue()
        {
            return inputValue;
        }

        public void SetValue(string newValue)
        {
            inputValue = newValue;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SetValue(InputTextBox.Text.Trim());
            DialogState.SetLastPermissionsReportName(GetValue());

            this.DialogResult = true;
        }
    }
}
