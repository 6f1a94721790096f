/*
 * Backs a filter-rule editor whose value can be picked from directory accounts. ComboStrings
 * builds the choice list from the report context's accounts, using the account field picked by
 * AdChooserType. FilterString reads and writes the rule's filter value, and the indexer reports a
 * blank value as a validation error. The chooser type decides both which field is listed and
 * whether the chooser is visible at all. RefreshFilterString re-announces the list while keeping
 * the current value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.Core.Model;
using PermissionsReporter.CoreStd.Input;
using PermissionsReporter.CoreStd.ViewModel;
using PermissionsReporter.Model;
using PermissionsReporter.View;

namespace Views;

public sealed class AdChooserViewModel(FilterRule filterRule, AdChooserViewModel.AdChooserType adChooserType) : AceFilterViewModel(filterRule: filterRule), IDataErrorInfo {
    public void RefreshFilterString() {
        String? filterString = this.FilterString;

        // The value is saved before ComboStrings is raised and then written back, so a non-empty
        // value survives the list being rebuilt.
        this.OnPropertyChanged(propertyName: nameof(this.ComboStrings));

        if (!String.IsNullOrEmpty(value: filterString)) {
            this.FilterString = filterString;
        }
    }

    public IEnumerable<String> ComboStrings {
        get {
            List<String> pairs = [];

            if (this.ADChooserType == AdChooserType.None) {
                return pairs;
            }

            // At most 32767 accounts are read. Any exception inside the loop body, including the
            // one thrown for an unknown chooser type, drops only that account.
            foreach (SecurityPrincipalDetails securityPrincipalDetails in ReportContext.GetInstance().directoryInfo.GetAccounts(isReportingForWindows: false).Take(count: 32767)) {
                try {
                    switch (this.ADChooserType) {
                        case AdChooserType.DisplayName:
                            // Names ending with the account's SID string are skipped, e.g. a
                            // display name equal to its own SID.
                            if (securityPrincipalDetails.DisplayName.EndsWith(value: securityPrincipalDetails.SidString)) {
                                continue;
                            }

                            pairs.Add(item: securityPrincipalDetails.DisplayName);

                            break;

                        case AdChooserType.AccountName:
                            if (securityPrincipalDetails.AccountName.EndsWith(value: securityPrincipalDetails.SidString)) {
                                continue;
                            }

                            pairs.Add(item: securityPrincipalDetails.AccountName);

                            break;

                        case AdChooserType.Sid:
                            pairs.Add(item: securityPrincipalDetails.SidString);

                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch {
                }
            }

            // Duplicates are removed before sorting with the default string comparer.
            return pairs.Distinct().Order();
        }
    }

    public enum AdChooserType {
        None,
        DisplayName,
        AccountName,
        Sid
    }

    private AdChooserType adChooserType = adChooserType;

    public AdChooserType ADChooserType {
        get => this.adChooserType;
        set {
            if (this.adChooserType != value) {
                this.adChooserType = value;

                // ComboStrings is not re-announced here; RefreshFilterString does that.
                this.OnPropertyChanged(propertyName: nameof(this.ADChooserType));
                this.OnPropertyChanged(propertyName: nameof(this.AdChooserVisibility));
            }
        }
    }

    public Visibility AdChooserVisibility => this.ADChooserType == AdChooserType.None ? Visibility.Collapsed : Visibility.Visible;

    public String FilterString {
        get => this.filterRule.FilterValue.ToString();
        set {
            String? existing = this.filterRule.FilterValue.Value as String;

            // An empty value never replaces a non-empty stored value; the notification is raised
            // again so bound controls show the kept value.
            if (String.IsNullOrEmpty(value: value) && !String.IsNullOrEmpty(value: existing)) {
                this.OnPropertyChanged(propertyName: nameof(this.FilterString));

                return;
            }

            if (existing != value) {
                this.filterRule.FilterValue.Value = value;
                this.OnPropertyChanged(propertyName: nameof(this.FilterString));
            }
        }
    }
    /// <summary>
    /// Every column name gets the same message, driven only by FilterString being null, empty or
    /// whitespace.
    /// </summary>
    public String this[String columnName] {
        get {
            String result = String.Empty;

            if (String.IsNullOrWhiteSpace(value: this.FilterString)) {
                result = "Filter value cannot be blank.";
            }

            return result;
        }
    }

    public String Error => String.Empty;
}
