/*
 * Connects a results panel to a grid-persistence control. Key input goes to the panel, and saving
 * or loading the layout covers both the grid state and the tree width.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Input;

namespace Views;

/// <summary>
/// Interaction logic for MainDisplayView.xaml
/// </summary>
public sealed partial class MainDisplayView : System.Windows.Controls.UserControl
{
    public MainDisplayView()
    {
        InitializeComponent();

        RegisterMessages();
    }


    private void RegisterMessages()
    {
        // The messenger holds this view weakly, so registering does not keep it alive. DoDialogMsg
        // then sorts the messages by tag.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, DoDialogMsg);
    }


    public void OnKeyDown(KeyEventArgs e)
    {
        resultsPanel.OnPreviewKeyDown(e);
    }


    public void SaveGridState(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        gridPersistence.SaveGridState(helper, index);
        resultsPanel.SaveTreeWidth();
    }


    public void LoadGridState(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        gridPersistence.RestoreGridState(helper, index);
        resultsPanel.RestoreTreeWidth();
    }


    private void DoDialogMsg(object recipient, TaggedValue m)
    {
        // Tags are compared against localized resource strings, and any other tag is ignored.
        if (m.Tag == ResourceStringLoader.GetString(401126002))
        {
            resultsPanel.SelectFirstItem();
        }
        else if (m.Tag == ResourceStringLoader.GetString(401125544))
        {
            resultsPanel.CollapseTree();
        }
    }
}
