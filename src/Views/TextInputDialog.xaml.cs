/*
 * Asks the user for a line of text, prefilled with the value stored in AppSettings. On OK the
 * input is trimmed, stored back and exposed as InputText.
 */
using System.Windows;

namespace Views;

public sealed partial class TextInputDialog : ChromeWindow
{
    public TextInputDialog()
    {
        InitializeComponent();
        inputTextBox.Text = AppSettings.GetQuinaryText();
        inputTextBox.Focus();
        InputText = string.Empty;
    }

    public string InputText { get; set; }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        InputText = inputTextBox.Text.Trim();
        AppSettings.SetQuinaryText(InputText);
        DialogResult = true;
    }
}
