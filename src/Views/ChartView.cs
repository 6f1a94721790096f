using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed class ChartView : UserControl, System.Windows.Markup.IComponentConnector
{
    private readonly cs source;
    internal RadCartesianChart Chart;
    bool _contentLoaded;

    public ChartView()
    {
        InitializeComponent();
        source = new cs();
        base.DataContext = new kw(source);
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
        System.Uri resourceLocator = new(StringLookup.chd(-492094816), UriKind.Relative);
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
        switch (connectionId)
        {
            case 1:
                ((RadButton)target).Click += OnCopyClick;
                return;
            case 2:
                Chart = (RadCartesianChart)target;
                return;
        }
        _contentLoaded = true;
    }
}
