using PermissionsReporter.Model;

/// <summary>
/// A filter rule that handles boolean values and permission match fields
/// </summary>
/// <param name="rule"></param>
internal sealed class PermissionsFilterViewModel(FilterRule rule) : FilterRuleViewModel2(rule)
{
    /// <summary>
    /// FIlter value as a boolean
    /// </summary>
    public bool FilterBool
    {
        // A missing value reads as true, so a new rule starts as a positive match until a value is
        // written.
        get => (bool)(filterRule.FilterValue.Value ?? true);
        set
        {
            // The value is stored boxed in the rule; only the FilterBool change is raised here, so
            // a binding to FilterBoolNegative is not told of the change.
            filterRule.FilterValue.Value = value;
            OnPropertyChanged(nameof(FilterBool));
        }
    }

    /// <summary>
    /// Gets or sets the negated value of FilterBool (!FilterBool)
    /// </summary>
    public bool FilterBoolNegative
    {
        // Derived purely from FilterBool, so both views always share one stored value.
        get => !FilterBool;
        set => FilterBool = !value;
    }

    /// <summary>
    /// Sets or clears a match field in the filter options
    /// </summary>
    /// <param name="field">The field to change</param>
    /// <param name="enabled">Whether the field is set</param>
    private void SetMatchField(FilterPermsMatchFields field, bool enabled)
    {
        // When the options hold no FilterPermsMatchFields value (null or another type), the call
        // does nothing and the field stays unset.
        if (filterRule.FilterOptions.Value is FilterPermsMatchFields current)
        {
            if (enabled)
            {
                // OR keeps the other flags; setting a field that is already set leaves the options
                // unchanged.
                filterRule.FilterOptions.Value = current | field;
                return;
            }

            // AND with the complement clears only this field, e.g. 0b0111 & ~0b0010 = 0b0101.
            filterRule.FilterOptions.Value = current & ~field;
        }
    }

    /// <summary>
    /// Whether a match field is set in the filter options
    /// </summary>
    /// <param name="field">The field to check</param>
    /// <returns>True if the options hold the field</returns>
    private bool HasMatchField(FilterPermsMatchFields field)
    {
        if (filterRule.FilterOptions.Value is FilterPermsMatchFields current)
        {
            // Compares against the whole mask, so a field made of several bits counts only when
            // all of its bits are set.
            return (current & field) == field;
        }

        // Options that are not match fields read as no field set.
        return false;
    }

    /// <summary>
    /// Whether the allow field has to match
    /// </summary>
    public bool PermissionsMatchAllow
    {
        get => HasMatchField(FilterPermsMatchFields.FieldAllow);
        set
        {
            SetMatchField(FilterPermsMatchFields.FieldAllow, value);
            OnPropertyChanged(nameof(PermissionsMatchAllow));
        }
    }

    /// <summary>
    /// Whether the rights field has to match
    /// </summary>
    public bool PermissionsMatchRights
    {
        get => HasMatchField(FilterPermsMatchFields.FieldRights);
        set
        {
            SetMatchField(FilterPermsMatchFields.FieldRights, value);
            OnPropertyChanged(nameof(PermissionsMatchRights));
        }
    }

    /// <summary>
    /// Whether the inheritance field has to match
    /// </summary>
    public bool PermissionsMatchInheritance
    {
        get => HasMatchField(FilterPermsMatchFields.FieldInheritance);
        set
        {
            SetMatchField(FilterPermsMatchFields.FieldInheritance, value);
            OnPropertyChanged(nameof(PermissionsMatchInheritance));
        }
    }

    /// <summary>
    /// Whether the sid field has to match
    /// </summary>
    public bool PermissionsMatchSid
    {
        get => HasMatchField(FilterPermsMatchFields.FieldSid);
        set
        {
            SetMatchField(FilterPermsMatchFields.FieldSid, value);
            OnPropertyChanged(nameof(PermissionsMatchSid));
        }
    }

    /// <summary>
    /// Whether only inherited entries are matched
    /// </summary>
    public bool PermissionsMatchInheritedOnly
    {
        get => HasMatchField(FilterPermsMatchFields.InheritedOnly);
        set
        {
            SetMatchField(FilterPermsMatchFields.InheritedOnly, value);
            OnPropertyChanged(nameof(PermissionsMatchInheritedOnly));
            // The inheritance option is enabled from this flag, so its change is raised here as
            // well.
            OnPropertyChanged(nameof(PermissionsMatchInheritanceEnabled));
        }
    }

    /// <summary>
    /// Whether the inheritance match option can be used
    /// </summary>
    public bool PermissionsMatchInheritanceEnabled => !PermissionsMatchInheritedOnly;

    /// <summary>
    /// Whether the scope field has to match
    /// </summary>
    public bool PermissionsMatchScope
    {
        get => HasMatchField(FilterPermsMatchFields.FieldScope);
        set
        {
            SetMatchField(FilterPermsMatchFields.FieldScope, value);
            OnPropertyChanged(nameof(PermissionsMatchScope));
        }
    }
}
