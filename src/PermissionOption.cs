/*
 * Supplies localized yes/no text for booleans, marker attributes, an attribute that carries a
 * name, and an abstract base for export columns. Each column starts checked and notifies bound
 * views whenever its check state changes.
 */
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
public static class YesNoFormatter {
    public static string FormatYesNo(bool value) {
        // False returns CommonStrings.No and true returns CommonStrings.Yes.
        if (!value) {
            return CommonStrings.No;
        }
        return CommonStrings.Yes;
    }
}
[AttributeUsage(AttributeTargets.Method)]
public sealed class CommandAttribute: Attribute {
    public CommandAttribute() {
    }
}
public abstract class ExportColumnBase: ObservableObject {
    private bool isChecked;
    public abstract string ColumnDescription {
        get;
    }
    public abstract int ExportColWidth {
        get;
    }
    public abstract int ColumnOptionAsInt {
        get;
    }
    protected ExportColumnBase() {
        // New columns start checked, so every column is exported unless the user clears it.
        IsChecked = true;
    }
    public bool IsChecked {
        get {
            return isChecked;
        }
        set {
            // Raises the change only on a real change, sparing bound views redundant updates.
            if (isChecked != value) {
                isChecked = value;
                // Each real change raises two notifications: first one for the property name taken
                // from the resource table, then one for IsChecked.
                base.OnPropertyChanged(ResourceStringLoader.GetString(401128747));
                base.OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class LocalizedNameAttribute: Attribute {
    private readonly string name;
    /// <summary>
    /// When this constructor is used, Name returns null.
    /// </summary>
    public LocalizedNameAttribute() {
    }
    public LocalizedNameAttribute([GeneralFlag] string name) {
        // The name is stored as given, with no check for null or empty.
        this.name = name;
    }
    [MarkerAttribute2]
    public string Name {
        get {
            return name;
        }
    }
}
