using Telerik.Windows.Controls;

namespace Views;

public sealed class FileStatsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
{
    readonly PermissionsReporter.Model.Stats.FileStats fileStats;

    private bool contentLoaded;

    public FileStatsPanel()
    {
        InitializeComponent();

        // Stats are created after InitializeComponent and wrapped for binding; the copy button
        // formats the same instance.
        fileStats = new();

        base.DataContext = new FileStatsViewModel(fileStats);
    }

    private void CopyButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Clipboard access can throw if another process holds the clipboard; nothing here catches
        // it.
        System.Windows.Clipboard.SetText(ReportFormatter.FormatReport(fileStats));
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    public void InitializeComponent()
    {
        if (contentLoaded) return;
        contentLoaded = true;
        System.Uri uri = new(StringLookup.xi(-225739551), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, uri);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Only connection id 1, the copy button, gets a handler.
        if (connectionId == 1)
        {
            ((RadButton)(target)).Click += new System.Windows.RoutedEventHandler(CopyButton_Click);
        }
        else
        {
            contentLoaded = true;
        }
    }
}
