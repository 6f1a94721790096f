using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed class CopyTextView : UserControl, System.Windows.Markup.IComponentConnector
{
    private readonly gt source;
    bool _contentLoaded;

    public CopyTextView()
    {
        InitializeComponent();
        source = new gt();
        base.DataContext = new ge(source);
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(dk.asi(source));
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
        System.Uri resourceLocator = new(StringLookup.chd(-492094747), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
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
            ((RadButton)target).Click += OnCopyClick;
            return;
        }
        _contentLoaded = true;
    }
}
