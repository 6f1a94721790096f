/*
 * Code-behind for a window that edits an exclusion: after loading its markup it binds to a view
 * model built around the exclusion it was given.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;
using System.Windows;

namespace Permissions.Views
{
    public sealed partial class ExclusionWindow
    {
        public ExclusionWindow(Exclusion model)
        {
            InitializeComponent();

            DataContext = new UpdateExclusionWindowViewModel(model);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
