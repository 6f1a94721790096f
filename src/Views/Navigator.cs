using System;
using CommunityToolkit.Mvvm.Messaging;

namespace Views;

/// <summary>
/// Holds the result page the main window shows (folders, files, principals, owners or shares).
/// Each change is announced as a <see cref="NodeHolder"/> message: the main window swaps in the
/// page's grid and the view model refreshes its Is...ViewSelected flags.
/// </summary>
public sealed class Navigator
{
    private static readonly Navigator instance = new();

    private SecurableObjectKind currentPage = SecurableObjectKind.Folder;

    private Navigator()
    {
    }

    public static Navigator GetInstance()
    {
        return instance;
    }

    public SecurableObjectKind GetCurrentPage()
    {
        return currentPage;
    }

    public void SetCurrentPage(SecurableObjectKind page)
    {
        currentPage = page;
        _ = WeakReferenceMessenger.Default.Send(new NodeHolder(page));
    }

    /// <summary>
    /// Takes the page by its kind name (a navigation item's tag or a command parameter); a name
    /// that is no kind is ignored.
    /// </summary>
    public void SetCurrentPage(string page)
    {
        if (Enum.TryParse(page, true, out SecurableObjectKind kind) && Enum.IsDefined(kind))
        {
            SetCurrentPage(kind);
        }
    }

    public void NavigateTo(string page)
    {
        SetCurrentPage(page);
    }
}
