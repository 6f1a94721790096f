// Stand-in for Ookii.Dialogs.Wpf (HyperlinkClickedEventArgs): carries the href of the link the user
// clicked in a task dialog.
using System;

namespace Ookii.Dialogs.Wpf;

public class HyperlinkClickedEventArgs : EventArgs
{
    public HyperlinkClickedEventArgs(string href)
    {
        Href = href;
    }

    /// <summary>
    /// The href attribute of the clicked &lt;a&gt; element, exactly as written in the dialog text.
    /// </summary>
    public string Href { get; }
}
