/*
 * Code-behind for the excluded-extensions editor: one handler closes the enclosing Telerik
 * drop-down when a nested element is clicked, and another restores a ProjectSettingsViewModel's
 * extensions text to the project default.
 */
namespace Views;

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

/// <summary>
///     Interaction logic for ExcludedExtensionsControl.xaml
/// </summary>
#pragma warning disable CA1515
public sealed partial class ExcludedExtensionsControl
{
    public ExcludedExtensionsControl()
    {
        this.InitializeComponent();
    }

    private void OnCloseDropDownClick(object? sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // Walks up the element's ancestors to the nearest RadDropDownButton; a sender with no
            // such ancestor is ignored.
            var dropDown = element.ParentOfType<RadDropDownButton>();
            if (dropDown != null)
            {
                dropDown.IsOpen = false;
            }
        }
    }

    [SuppressMessage("ReSharper", "RedundantLambdaSignatureParentheses")]
    [SuppressMessage("ReSharper", "RedundantCast")]
    private void OnResetToDefaultsClick(object? sender, RoutedEventArgs e)
    {
        // Only a ProjectSettingsViewModel data context is reset; any other context leaves the text
        // unchanged.
        if (this.DataContext is ProjectSettingsViewModel settings)
        {
            // Replaces whatever the user typed with the default list held on Project.
            settings.FilePermissionsExcludedExtensionsText = PermissionsReporter.Model.Project.DefaultExcludedExts;
        }
    }
}
#pragma warning restore CA1515
