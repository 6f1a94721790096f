/*
 * Code-behind for the about page. After the XAML is built, it fills the help text box from an RTF
 * resource embedded in the executing assembly. It opens web pages through PathHelper.OpenWebLink,
 * using either a fixed tag-to-address table or the link's own target.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using PermissionsReporter.Core.FileSystem;
using Telerik.Windows.Controls;

namespace Views;

/// <summary>
///     Interaction logic for AboutView.xaml
/// </summary>
public sealed partial class AboutView : ViewControlBase {
    public AboutView() {
        this.InitializeComponent();

        // Must follow InitializeComponent, which creates HelpTextBox.
        this.LoadHelpFile();
    }

    private void LoadHelpFile() {
        using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name: $"{nameof(PermissionsReporter)}.OuterHelpText.rtf");

        // A missing resource yields a null stream and leaves the help box as the XAML defined it.
        if (stream is not null) {
            this.HelpTextBox.Selection.Load(stream: stream, format: DataFormats.Rtf);
        }
    }

    private void Hyperlink_Click(Object sender, RoutedEventArgs e) {
        // Only hyperlinks carrying a string Tag are handled; an unknown tag falls through the
        // switch and opens nothing.
        if (e.Source is Hyperlink hyperlink && hyperlink.Tag is String hyperlinkValue) {
            switch (hyperlinkValue) {
                case "about":
                    PathHelper.OpenWebLink(url: "https://permissionsreporter.com/about");

                    break;

                case "help":
                    PathHelper.OpenWebLink(url: "https://beta.permissionsreporter.com/help/nonadmin");

                    break;

                case "discord":
                    PathHelper.OpenWebLink(url: "https://permissionsreporter.com/discord");

                    break;

                case "github":
                    PathHelper.OpenWebLink(url: "https://github.com/PermissionsReporter/PermissionsReporter");

                    break;

                case "license":
                    PathHelper.OpenWebLink(url: "https://permissionsreporter.com/license");

                    break;

                case "releasenotes":
                    PathHelper.OpenWebLink(url: "https://beta.permissionsreporter.com/release_notes/nonadmin");

                    break;
            }
        }
    }

    private void Hyperlink_RequestNavigate(Object sender, RequestNavigateEventArgs e) {
        PathHelper.OpenWebLink(url: e.Uri.ToString());

        // Marking the routed event handled stops it here, so no enclosing navigation host also
        // acts on the address.
        e.Handled = true;
    }
}
