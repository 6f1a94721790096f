/*
 * Shows license information. On construction, RTF text from RtfContent is loaded into a document
 * box. Clicked hyperlinks open web links, taken either from a tag-keyed lookup or from the link's
 * own URI.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using PermissionsReporter.Core.FileSystem;
using Telerik.Windows.Controls;
using PermissionsReporter.CoreStd.Utility;

namespace Permissions.Views
{
    public sealed partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            this.InitializeComponent();

            PopulateOpenSourceRichTextBoxFromRtf();
        }

        private void PopulateOpenSourceRichTextBoxFromRtf()
        {
            using MemoryStream stream = new(Encoding.UTF8.GetBytes(RtfContent.GetOpenSourceLicense()));
            // The parsed RTF replaces the current selection in the box rather than being assigned
            // as a whole document.
            DocumentBox.Selection.Load(stream, DataFormats.Rtf);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            if (e.Source is Hyperlink hyperlink)
            {
                // A tag that is missing, is not a string, or matches none of these keys falls
                // through, and nothing opens.
                switch (hyperlink.Tag as string)
                {
                    case "publisherLogo":
                        // Only this value gets a scheme prefixed; the other values are passed on
                        // unchanged.
                        PathHelper.OpenWebLink($"https://{Strings.CompanyUrl}");
                        break;
                    case "companyPolicyUrl":
                        PathHelper.OpenWebLink(Strings.CompanyPolicyUrl);
                        break;
                    case "repoUrl":
                        PathHelper.OpenWebLink(Strings.RepoUrl);
                        break;
                    case "windowsDotNetDesktopRuntime8Url":
                        PathHelper.OpenWebLink(Strings.WindowsDotNetDesktopRuntime8Url);
                        break;
                    case "telerikLink":
                        PathHelper.OpenWebLink(Strings.TelerikUri);
                        break;
                }
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            PathHelper.OpenWebLink(e.Uri.ToString());
            // Marking the event handled stops it from being processed further after the link is
            // opened.
            e.Handled = true;
        }
    }
}
