/*
 * Holds extra directory attributes for an account as mutable properties. The strings start empty
 * rather than null, while Created and HistoricalSid stay null until set.
 */
namespace PermissionsReporter.Core.Model;
using System;
using PermissionsReporter.Core.Utility;
public class AdExtendedInfo
{
    DateTime? created;
    string? historicalSid;
    string description = string.Empty;
    string manager = string.Empty;
    string department = string.Empty;
    string title = string.Empty;
    public AdExtendedInfo() { }
    public string Description
    {
        get => description;
        set => description = value;
    }
    public string Manager
    {
        get => manager;
        // Only Manager passes through the AccountName category of StringCache before being stored;
        // the other strings are stored exactly as assigned.
        set => manager = StringCache.GetInstance(StringCacheCategory.AccountName).Intern(value);
    }
    public string Department
    {
        get => department;
        set => department = value;
    }
    public string Title
    {
        get => title;
        set => title = value;
    }
    public DateTime? Created
    {
        get => created;
        set => created = value;
    }
    public string? HistoricalSid
    {
        get => historicalSid;
        set => historicalSid = value;
    }
}
