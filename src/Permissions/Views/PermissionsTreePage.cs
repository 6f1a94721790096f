/*
 * Shows a tree of permission groups, bound to the filter settings' root group. Loading, ReloadData
 * and theme changes all call RefreshTree, which refreshes the item view, updates layout and
 * expands every node. Cancelling the collapse and selection previews keeps nodes from being
 * collapsed or selected.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows;

namespace Permissions.Views;

public sealed partial class PermissionsTreePage : UserControl
{
  public PermissionsTreePage()
    {
      InitializeComponent();
      PaletteManager.dje_zHJBLBAPR_ejd.ThemeChanged += new PaletteManager.ThemeChangedHandler( PaletteManager_ThemeChanged );
    }

  private void PermissionTree_PreviewCollapsed( object sender, Telerik.Windows.RadRoutedEventArgs e )
    {
      e.Handled = true;
    }

  private void PermissionTree_PreviewSelected( object sender, Telerik.Windows.RadRoutedEventArgs e )
    {
      e.Handled = true;
    }

  private void UserControl_Loaded( object sender, System.Windows.RoutedEventArgs e )
    {
      RefreshTree();
    }

  public void ReloadData()
    {
      // Clearing the context first makes bindings re-evaluate even if GetRootGroup returns the
      // same instance.
      DataContext = ( object )null;
      DataContext = ( object )FilterSettings.dje_zHJBLBAPR_ejd.GetRootGroup();
      RefreshTree();
    }

  private void RefreshTree()
    {
      ( ( System.Windows.Data.CollectionView ) PermissionTree.Items ).Refresh();
      PermissionTree.UpdateLayout();
      PermissionTree.ExpandAll();
    }

  private void PaletteManager_ThemeChanged( bool e )
    {
      RefreshTree();
    }
}
