/*
 * Dialog that edits a share value: the box is prefilled from ReportSettings, and the button stores
 * the trimmed text, saves it back to ReportSettings and ends the dialog with DialogResult true.
 */
using System.Windows;

namespace Reporting
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public sealed partial class InputDialog: Window
    {
        private string result;

        public InputDialog()
        {
            InitializeComponent();
            inputBox.Text = ReportSettings.getShare();
            inputBox.Focus();
            // The result stays empty unless the button is used.
            SetValue(string.Empty);
        }

        public string GetValue ()
        {
            return this.result;
        }

        public void SetValue (string value)
        {
            this.result = value;
        }

        private void Button_OnClick (object sender, RoutedEventArgs e)
        {
            SetValue(inputBox.Text.Trim());
            ReportSettings.setShare(GetValue());
            this.DialogResult = true;
        }
    }
}
