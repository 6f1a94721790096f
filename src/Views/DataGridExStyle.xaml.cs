/*
 * Declares an IFilterView control that loads its markup once. Connect ignores every id, so no
 * elements or handlers are wired.
 */
namespace Views;

public sealed class FilterRuleView2 : System.Windows.Controls.UserControl, IFilterView, System.Windows.Markup.IComponentConnector
{
    bool contentLoaded;

    public FilterRuleView2()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameterless constructor runs first, so the markup is loaded before DataContext is set
    /// to a j built from the rule.
    /// </summary>
    public FilterRuleView2(PermissionsReporter.Model.FilterRule filterRule) : this()
    {
        base.DataContext = new j(filterRule);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    public void InitializeComponent()
    {
        if (contentLoaded) return;
        contentLoaded = true;
        System.Uri uri = new System.Uri(StringLookup.xi(-225741657), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, uri);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        contentLoaded = true;
    }
}
