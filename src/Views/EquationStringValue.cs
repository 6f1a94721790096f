/*
 * View model for a principal filter rule whose value is a string, optionally picked from a combo
 * list filled from cached principals. ADChooserType decides which principal field feeds that list
 * and whether the chooser is shown. FilterString reads and writes the wrapped rule's filter value
 * but will not clear a value already set. The IDataErrorInfo indexer reports the same error for
 * any column while the filter string is blank.
 */
using System.ComponentModel;
using System.Windows;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

namespace Views;

public sealed class AdvancedPrincipalFilterVM : FilterRuleViewModel2, IDataErrorInfo
{
    /// <summary>
    /// Starts as None until the constructor assigns it, so the constructor's assignment raises
    /// change notices only for a type other than None.
    /// </summary>
    private AdChooserType adChooserType;

    public AdvancedPrincipalFilterVM(FilterRule model, AdChooserType type) : base(model)
    {
        ADChooserType = type;
    }

    /// <summary>
    /// Re-reads the combo list and reassigns the filter string, which sends FilterString change
    /// notices again. An empty filter is skipped, because the setter would ignore it anyway.
    /// </summary>
    public void RefreshFilter()
    {
        var filter = FilterString;
        OnPropertyChanged(nameof(ComboStrings));
        if (!string.IsNullOrEmpty(filter))
            FilterString = filter; // Rematch to new displayname
    }

    public IEnumerable<string> ComboStrings
    {
        get
        {
            var ret = new List<string>();
            if (ADChooserType == AdChooserType.None) return ret;

            // At most short.MaxValue (32767) principals are read. A principal that throws while
            // being read is skipped by the empty catch, so one bad entry does not empty the list.
            foreach (var security in PermissionsStore.GetInstance().GetPrincipalCache()
                         .GetPrincipals(false).Take(short.MaxValue))
                try
                {
                    switch (ADChooserType)
                    {
                        case AdChooserType.DisplayName:
                            // A display name that ends with the principal's own SID string is left
                            // out; the same rule applies to account names below.
                            if (security.DisplayName.EndsWith(security.SidString)) break;
                            ret.Add(security.DisplayName);
                            break;
                        case AdChooserType.AccountName:
                            if (security.AccountName.EndsWith(security.SidString)) break;
                            ret.Add(security.AccountName);
                            break;
                        case AdChooserType.Sid:
                            ret.Add(security.SidString);
                            break;
                        case AdChooserType.None:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch
                {
                }

            // Duplicates are removed, and the rest is sorted with the default string comparer when
            // the binding enumerates the result.
            return ret.Distinct().Order();
        }
    }

    public AdChooserType ADChooserType
    {
        get => adChooserType;
        set
        {
            if (adChooserType != value)
            {
                adChooserType = value;
                OnPropertyChanged(nameof(ADChooserType));
                // AdChooserVisibility is computed from this property, so both change notices are
                // raised together.
                OnPropertyChanged(nameof(AdChooserVisibility));
            }
        }
    }

    public Visibility AdChooserVisibility => ADChooserType == AdChooserType.None ? Visibility.Collapsed : Visibility.Visible;

    public string FilterString
    {
        get => filterRule.FilterValue.ToString();
        set
        {
            var currentValue = filterRule.FilterValue.Value as string;
            // An empty value never overwrites a non-empty one; the notice is raised anyway so the
            // bound control reads the kept value back. For example, with "alice" stored, clearing
            // the box leaves the getter returning "alice".
            if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(currentValue))
            {
                OnPropertyChanged(nameof(FilterString));
                return;
            }

            // If the stored value is not a string, currentValue is null, and any non-empty value
            // is written.
            if (currentValue != value)
            {
                filterRule.FilterValue.Value = value;
                OnPropertyChanged(nameof(FilterString));
            }
        }
    }

    public string this[string columnName]
    {
        get
        {
            var @out = string.Empty;

            // Every column name gets this same check, so the error shows on whichever field asks
            // while the string is empty or whitespace.
            if (string.IsNullOrWhiteSpace(FilterString))
                @out = ValidationStrings.EquationStringCantBeEmpty;

            return @out;
        }
    }

    /// <summary>
    /// There is no object-level error; all validation comes from the indexer.
    /// </summary>
    public string Error => string.Empty;

    public enum AdChooserType
    {
        None,
        DisplayName,
        AccountName,
        Sid
    }
}
