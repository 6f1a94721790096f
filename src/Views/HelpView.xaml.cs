/*
 * Shows a help window that takes its data from AboutViewModel. Its rich-text editor is filled
 * during construction from an RTF file embedded in the assembly. A hyperlink either navigates to
 * its own URI or, when clicked, opens a fixed target chosen by its Tag string.
 */
using PermissionsReporter.Core.FileSystem;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Views;

/// <summary>
/// Interaction logic for HelpView.xaml
/// </summary>
public sealed partial class HelpView : ChromeWindow
{
    public HelpView()
    {
        InitializeComponent();
        DataContext = new AboutViewModel();

        LoadReadme();
    }


    private void LoadReadme()
    {
        using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PermissionsReporter.Version.Resources.ReportFolderReadmeFile.rtf");
        // If the named resource is not embedded, the editor stays empty rather than failing.
        if (stream is not null)
        {
            editor.Selection.Load(stream, DataFormats.Rtf);
        }
    }


    private void RequestHyperlink(object? sender, RequestNavigateEventArgs? e)
    {
        PathHelper.OpenWebLink(e!.Uri.ToString());
        // Marking the event handled stops further navigation processing once the link has been
        // opened.
        e.Handled = true;
    }


    private void OnHyperlinkClick(object? sender, RoutedEventArgs? e)
    {
        if (e!.Source is not Hyperlink link)
        {
            return;
        }

        // A Tag with no matching case, or a Tag that is not a string, is ignored. Both email tags
        // open the same mail target.
        switch (link.Tag as string)
        {
            case "bug":
                PathHelper.OpenWebLink("https://github.com/sample-owner/Permissions_Reporter/blob/.github/ISSUE_TEMPLATE/BugReport.md");
                break;
            case "idea":
                PathHelper.OpenWebLink("https://github.com/sample-owner/Permissions_Reporter/issues");
                break;
            case "emailme":
                PathHelper.OpenWebLink("mailto:feedback@contact.example");
                break;
            case "emailauthor":
                PathHelper.OpenWebLink("mailto:feedback@contact.example");
                break;
            case "github":
                PathHelper.OpenWebLink("https://github.com/sample-owner/Permissions_Reporter");
                break;
            case "reportfolderfile":
                PathHelper.OpenWebLink(@"K:\Builds\Permissions Reporter\Report_Folder\Documents\ReportFolderReadmeFile.rtf");
                break;
        }
    }
}
