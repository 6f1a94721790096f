/*
 * Window that closes on Escape and stops its scheduled-tasks view model's refresh timer when it
 * closes, so the timer does not keep running after the window is gone.
 */
using System;
using System.Runtime.InteropServices;

namespace Views;

[Guid("5232B88E-7975-4497-B18C-361BA7E6FC5B")]
public sealed partial class LiveStatusWindow : ChromeWindow
{
    public LiveStatusWindow()
    {
        InitializeComponent();
        RegisterEscapeToClose();
    }

    protected override void OnClosed(EventArgs e)
    {
        (DataContext as ScheduledTasksViewModel)?.StopRefreshTimer();
        base.OnClosed(e);
    }
}
