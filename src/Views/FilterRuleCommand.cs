/*
 * A bindable command for one filter preset: it shows a full and a short label for the preset and a
 * count of examined items, and it applies the preset when invoked. When executed, it fills the
 * shared TargetGroup with the preset's rules, hands that group to the FilterRuleManager instance,
 * clears the group, and then sends a tagged message through the default weak-reference messenger.
 * Count and ShowCount change only through UpdateCount, and each change also raises a change notice
 * for the derived IsEmpty flag.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.Windows.Input;
using Strings = PermissionsReporter.Strings;

namespace Views;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "<Pending")]
public sealed class FilterRuleCommand : ObservableObject, ICommand
{
    /// <summary>
    /// Preset raises no change notice, and Text and ShortText are worked out on each read, so a
    /// binding shows a changed Preset only when it reads those labels again.
    /// </summary>
    public FilterRulePreset Preset { get; set; }

    public FilterRuleCategory Category { get; init; }
    /// <summary>
    /// Required, so every object initializer must supply it; Execute uses it as a scratch group
    /// that is filled and then cleared, so it holds no preset rules once Execute returns.
    /// </summary>
    public required FilterRuleGroup TargetGroup { get; set; }

    public string Text => Preset.GetEnumDescription();
    /// <summary>
    /// Looked up through the switch in GetEnumShortText on every read; nothing is cached.
    /// </summary>
    public string ShortText => GetEnumShortText(Preset);

    /// <summary>
    /// IsEmpty depends on both Count and ShowCount, so a change to either raises its change notice
    /// too.
    /// </summary>
    public long Count
    {
        get;
        // The private setter leaves UpdateCount as the only code here that changes Count.
        private set
        {
            // SetProperty returns false when the value is unchanged, so writing the same count
            // twice raises no notices at all. For example, going from 5 to 0 with ShowCount true
            // raises Count and then IsEmpty, which now reads true.
            if (SetProperty(ref field, value, nameof(Count)))
            {
                OnPropertyChanged(nameof(IsEmpty));
            }
        }
    }

    public bool ShowCount
    {
        get;
        private set
        {
            // Same pattern as Count: the IsEmpty notice follows only a real change, so hiding
            // counts that are already hidden raises nothing.
            if (SetProperty(ref field, value, nameof(ShowCount)))
            {
                OnPropertyChanged(nameof(IsEmpty));
            }
        }
    }

    /// <summary>
    /// Zero counts as empty only while counts are shown; hidden counts never mark the command
    /// empty.
    /// </summary>
    public bool IsEmpty => ShowCount && Count == 0;

    /// <summary>
    /// Presets with no short text entry fall back to the full enum description, so a new preset
    /// still shows a label.
    /// </summary>
    private static string GetEnumShortText(FilterRulePreset enumValue)
    {
        // cSpell:disable
        return enumValue switch {
            FilterRulePreset.PermissionsAllowingLocalAdminAccounts      => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingLocalAdminAccounts,
            FilterRulePreset.PermissionsAllowingDomainAdminAccounts     => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingDomainAdminAccounts,
            FilterRulePreset.PermissionsAllowingFullControlEveryone     => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingFullControlEveryone,
            FilterRulePreset.PermissionsAllowingAnonymousAccess         => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingAnonymousAccess,
            FilterRulePreset.PermissionsAllowingGuestAccess             => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingGuestAccess,
            FilterRulePreset.PermissionsExplicitlyAllowingAccess        => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyAllowingAccess,
            FilterRulePreset.PermissionsExplicitlyDenyingAccess         => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyDenyingAccess,
            FilterRulePreset.FoldersNotInheritingPermissions            => Strings.EnumStrings.FilterRulePresetShortFoldersNotInheritingPermissions,
            FilterRulePreset.NonInheritedPermissions                    => Strings.EnumStrings.FilterRulePresetShortNonInheritedPermissions,
            FilterRulePreset.FoldersWithPermissionsNotMatchingParent    => Strings.EnumStrings.FilterRulePresetShortFoldersWithPermissionsNotMatchingParent,
            FilterRulePreset.FoldersWithInconsistentInheritedPermissions=> Strings.EnumStrings.FilterRulePresetShortFoldersWithInconsistentInheritedPermissions,
            FilterRulePreset.FoldersWithStaleInheritedPermissions       => Strings.EnumStrings.FilterRulePresetShortFoldersWithStaleInheritedPermissions,
            FilterRulePreset.PermissionsExplicitlyReferencingUsers      => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyReferencingUsers,
            FilterRulePreset.PermissionsExplicitlyReferencingGroups     => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyReferencingGroups,
            FilterRulePreset.PermissionsReferencingServiceAccounts      => Strings.EnumStrings.FilterRulePresetShortPermissionsReferencingServiceAccounts,
            FilterRulePreset.PermissionsReferencingComputerAccounts     => Strings.EnumStrings.FilterRulePresetShortPermissionsReferencingComputerAccounts,
            FilterRulePreset.PermissionsDisabledAccounts                => Strings.EnumStrings.FilterRulePresetShortPermissionsDisabledAccounts,
            FilterRulePreset.PermissionsNotWellKnownSids                => Strings.EnumStrings.FilterRulePresetShortPermissionsNotWellKnownSids,
            FilterRulePreset.PermissionsWithSpecialPermissions          => Strings.EnumStrings.FilterRulePresetShortPermissionsWithSpecialPermissions,
            FilterRulePreset.PermissionsUnresolvedAccounts              => Strings.EnumStrings.FilterRulePresetShortPermissionsUnresolvedAccounts,
            FilterRulePreset.PermissionsReferencingEmptyGroups          => Strings.EnumStrings.FilterRulePresetShortPermissionsReferencingEmptyGroups,
            FilterRulePreset.PermissionsWithHistoricalSids              => Strings.EnumStrings.FilterRulePresetShortPermissionsWithHistoricalSids,
            FilterRulePreset.PermissionsExplicitlyReferencingAccount    => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyReferencingAccount,
            FilterRulePreset.PermissionsExplicitlyAllowingAccountAccess => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyAllowingAccountAccess,
            FilterRulePreset.PermissionsExplicitlyDenyingAccountAccess  => Strings.EnumStrings.FilterRulePresetShortPermissionsExplicitlyDenyingAccountAccess,
            FilterRulePreset.PermissionsAllowingAccountRead             => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingAccountRead,
            FilterRulePreset.PermissionsAllowingAccountWrite            => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingAccountWrite,
            FilterRulePreset.PermissionsAllowingAccountModify           => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingAccountModify,
            FilterRulePreset.PermissionsAllowingAccountFullControl      => Strings.EnumStrings.FilterRulePresetShortPermissionsAllowingAccountFullControl,
            FilterRulePreset.FoldersOwnedByAccount                      => Strings.EnumStrings.FilterRulePresetShortFoldersOwnedByAccount,
            _ => enumValue.GetEnumDescription(),
        };
        // cSpell:enable
    }

    /// <summary>
    /// Count is set before ShowCount, so IsEmpty can be raised twice and briefly read the new count
    /// with the old visibility.
    /// </summary>
    public void UpdateCount(bool showCount, long examinedItemCount)
    {
        Count = examinedItemCount;
        // Worked case: from (ShowCount true, Count 5), calling UpdateCount(false, 0) first sets
        // Count to 0, and IsEmpty reads true. The ShowCount change then raises IsEmpty again, and
        // it reads false.
        ShowCount = showCount;
    }

    #region ICommand
#pragma warning disable IDISP001
    /// <summary>
    /// Never raised, because CanExecute always returns true.
    /// </summary>
    public event EventHandler? CanExecuteChanged;
#pragma warning restore IDISP001

    /// <summary>
    /// The parameter is ignored here and in Execute; the command acts only on its own Preset and
    /// TargetGroup.
    /// </summary>
    public bool CanExecute(object? parameter) { return true; }

    /// <summary>
    /// The order matters: the preset fills TargetGroup, the manager copies it, and only then is
    /// TargetGroup reset. Resetting earlier would copy an empty group.
    /// </summary>
    public void Execute(object? parameter)
    {
        // Writes the rules for the current Preset into TargetGroup, which is the step the manager
        // call below depends on.
        FilterPresetCatalog.ApplyPreset(Preset, TargetGroup);
        // The manager comes from GetInstance, so every preset command gives its filled group to
        // the same instance.
        FilterRuleManager.GetInstance().ResetAndCopy(TargetGroup);

        // Clears the group so the next Execute, perhaps with a different Preset, starts from an
        // empty group.
        TargetGroup.Reset();
        // The main view model shows the filter editor with the copied rules, as after the other
        // preset paths.
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401136800)));
    }
    #endregion
}
