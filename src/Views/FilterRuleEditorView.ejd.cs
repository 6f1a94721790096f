using PermissionsReporter.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed class FilterRuleView : UserControl, IRefreshable, System.Windows.Markup.IComponentConnector
{
    bool _contentLoaded;

    public FilterRuleView()
    {
        InitializeComponent();
        return;
    }

    public FilterRuleView(FilterRule filterRule) : this()
    {
        base.DataContext = new AccountTypeFilterViewModel(filterRule);
        return;
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocator = new(StringLookup.chd(-492100639), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
        return;
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        _contentLoaded = true;
        return;
    }
}
