/*
 * A dialog that asks for a single text value. It is prefilled from SettingsStore2, and on save the
 * trimmed text is stored back and returned through FilterText.
 */
using System.Windows;

namespace Views;

/// <summary>
/// Interaction logic for GetTextDialog.xaml
/// </summary>
public sealed partial class TextInputDialog : DialogWindowBase
{
    public TextInputDialog()
    {
        InitializeComponent();
        InputTextBox.Text = SettingsStore2.GetMarkdownUrl();
        InputTextBox.Focus();
        // FilterText stays empty unless the user saves.
        FilterText = string.Empty;
    }

    public string FilterText { get; set; }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        FilterText = InputTextBox.Text.Trim();
        SettingsStore2.PutMarkdownUrl(FilterText);
        // Setting DialogResult to true closes the dialog with a positive result.
        DialogResult = true;
    }
}
