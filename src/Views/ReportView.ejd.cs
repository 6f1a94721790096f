using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed class DropDownSelectorView : UserControl, System.Windows.Markup.IComponentConnector
{
    internal RadSplitButton SplitButton;
    internal RadDropDownButton DropDownButton;
    bool _contentLoaded;

    public DropDownSelectorView()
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
        System.Uri resourceLocator = new(StringLookup.chd(-492096220), UriKind.Relative);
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
        switch (connectionId)
        {
            case 1:
                SplitButton = (RadSplitButton)target;
                return;
            case 2:
                ((RadListBox)target).SelectionChanged += delegate (object sender, SelectionChangedEventArgs e)
                {
                    if (sender is RadListBox listBox)
                    {
                        RadSplitButton splitButton = listBox.ParentOfType<RadSplitButton>();
                        if (splitButton != null && splitButton.IsOpen)
                        {
                            splitButton.IsOpen = false;
                        }
                    }
                    e.Handled = true;
                };
                return;
            case 3:
                DropDownButton = (RadDropDownButton)target;
                return;
            case 4:
                ((RadListBox)target).SelectionChanged += OnDropDownListSelectionChanged;
                return;
        }
        _contentLoaded = true;
    }
    void OnDropDownListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is RadListBox listBox)
        {
            RadDropDownButton dropDownButton = listBox.ParentOfType<RadDropDownButton>();
            if (dropDownButton != null && dropDownButton.IsOpen)
            {
                dropDownButton.IsOpen = false;
            }
        }
        e.Handled = true;
        return;
    }
}
