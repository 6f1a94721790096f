using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed class ListBoxView : UserControl, System.Windows.Markup.IComponentConnector
{
    internal RadListBox ItemsList;
    bool _contentLoaded;

    public ListBoxView()
    {
        InitializeComponent();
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
        System.Uri resourceLocator = new(StringLookup.chd(-492094630), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
        return;
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        if (connectionId == 1)
        {
            ItemsList = (RadListBox)target;
            return;
        }
        _contentLoaded = true;
        return;
    }
}
