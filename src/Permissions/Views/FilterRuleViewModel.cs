/*
 * Wraps a filter rule for data binding and exposes its operator and basic-permission value as
 * properties that notify on change and write straight through to the wrapped rule. The constructor
 * can change the rule itself, so callers holding the rule see that changed state afterward.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Permissions.Views;

public sealed class FilterRuleViewModel : ViewModelBase
{
  private readonly FilterRule _filterRule;

  public FilterRuleViewModel( FilterRule filterRule )
    {
      _filterRule = filterRule;
      if ( _filterRule.FilterDataType != FilterDataType.PermissionsBasic )
        {
          // A rule of another type is switched to basic-permissions type, overwriting whatever type it had.
          _filterRule.FilterDataType = FilterDataType.PermissionsBasic;
          // These defaults go through the property setters, so each raises a change notification
          // if it differs from the stored value.
          FilterOperator = FilterOperator.Contains;
          BasicPermissions = PermissionsItem.BasicPermissionType.FullControl;
        }
    }

  public FilterOperator FilterOperator
    {
      get
        {
          return _filterRule.FilterOperator;
        }
      set
        {
          // The equality check keeps bindings from being notified when the value is unchanged.
          if ( _filterRule.FilterOperator != value )
            {
              _filterRule.FilterOperator = value;
              OnPropertyChanged( StringTable.ber( -1439035702 ) );
            }
        }
    }

  public PermissionsItem.BasicPermissionType BasicPermissions
    {
      get
        {
          return _filterRule.FilterValue.Value;
        }
      set
        {
          if ( _filterRule.FilterValue.Value != value )
            {
              _filterRule.FilterValue.Value = value;
              OnPropertyChanged( StringTable.ber( -1439035811 ) );
            }
        }
    }
}
