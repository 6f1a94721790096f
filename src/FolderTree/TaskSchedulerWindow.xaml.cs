/*
 * Lists and manages Windows Task Scheduler tasks that launch this application's executable.
 * GetTaskList rebuilds ScheduledTaskList from the tasks directly in the root folder; subfolders
 * are not searched. It keeps only enabled tasks whose first action is an ExecAction with a path
 * containing the executable's file name. Creating and editing both go through EditTask, which
 * shows a definition dialog and then a credentials dialog before registering the task under those
 * credentials. The run, stop and delete commands act on SelectedTask, and each action rechecks for
 * null. A dispatcher timer refreshes every listed item every two seconds.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.Core.Utility;
using System.IO;

namespace FolderTree;

public sealed class ScheduledTasksViewModel : ViewModelBase
{
    private ScheduledTaskItem? _selectedTask;

    /// <summary>
    /// ApplicationIdle priority lets ticks run only when the dispatcher has no more urgent work;
    /// 2000 ms gives the two-second refresh.
    /// </summary>
    private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
    {
        Interval = new TimeSpan(0, 0, 0, 0, 2000)
    };

    public ScheduledTasksViewModel()
    {
        NewTaskCommand = new RelayCommand(NewTaskCommandAction);
        EditTaskCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(EditTaskCommandAction, () => IsTaskSelected));
        RemoveTaskCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(RemoveTaskCommandAction, () => IsTaskSelected));
        HelpCommand = new(HelpCommandAction);
        RunCommand = new(() => LanguageUtils.ExecIfTrue(RunCommandAction, () => IsTaskSelected));
        RefreshCommand = new(GetTaskList);
        StopCommand = new(() => LanguageUtils.ExecIfTrue(StopCommandAction, () => IsTaskSelected));

        ScheduledTaskList = new ObservableCollection<ScheduledTaskItem>();
        // The list is filled once here, before the timer starts, so the first tick already has
        // items to refresh.
        GetTaskList();
        // The tick reaches the view model through a weak reference, so the running timer does not
        // keep it alive; the timer stops once the view model has been collected.
        WeakReference<ScheduledTasksViewModel> owner = new WeakReference<ScheduledTasksViewModel>(this);
        _dispatcherTimer.Tick += (sender, e) =>
        {
            if (owner.TryGetTarget(out ScheduledTasksViewModel? target))
            {
                target._dispatcherTimer_Tick(sender, e);
            }
            else
            {
                (sender as DispatcherTimer)?.Stop();
            }
        };
        _dispatcherTimer.Start();
    }

    public RelayCommand NewTaskCommand { get; set; }

    public RelayCommand EditTaskCommand { get; set; }

    public RelayCommand RemoveTaskCommand { get; set; }

    public RelayCommand HelpCommand { get; set; }

    public RelayCommand RunCommand { get; set; }

    public RelayCommand StopCommand { get; set; }

    public RelayCommand RefreshCommand { get; set; }

    public ScheduledTaskItem? SelectedTask
    {
        get => _selectedTask;
        set
        {
            if (_selectedTask != value)
            {
                _selectedTask = value;
                OnPropertyChanged(nameof(SelectedTask));
                OnPropertyChanged(nameof(IsTaskSelected));
            }
        }
    }

    public bool IsTaskSelected => SelectedTask is not null;

    public ObservableCollection<ScheduledTaskItem> ScheduledTaskList { get; set; }

    private void GetTaskList()
    {
        // The list is cleared first, so if the scheduler throws partway the list holds only the
        // tasks added before the error, and the error is shown.
        ScheduledTaskList.Clear();

        try
        {
            using TaskServiceScope taskServiceScope = new();
            using TaskService taskService = new();
            GetTaskList(taskService.RootFolder);
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private void GetTaskList(TaskFolder taskFolder)
    {
        string appExePath = GlobalStrings.AppExePath;

        // Tasks with no actions or that are disabled are never listed.
        foreach (Microsoft.Win32.TaskScheduler.Task task in taskFolder.Tasks.Where(t => t.Definition.Actions.Count > 0 && t.Enabled))
        {
            // Only the first action is checked; a task whose first action is not an ExecAction is
            // skipped even if a later action starts the application.
            if (task.Definition.Actions.FirstOrDefault() is ExecAction execAction)
            {
                string path = execAction.Path;

                // Case-insensitive substring match on the file name only: with a file name of
                // reporter.exe, an action path D:\bin\OldReporter.exe also matches.
                if (path.Contains(Path.GetFileName(appExePath), StringComparison.OrdinalIgnoreCase))
                {
                    ScheduledTaskList.Add(new ScheduledTaskItem(task));
                }
            }
        }
    }

    private void NewTaskCommandAction()
    {
        try
        {
            TaskDefinition newTaskDefinition;

            // This service is disposed right after NewTask; EditTask opens its own service to
            // register the definition.
            using (TaskService taskService = new TaskService())
            {
                newTaskDefinition = taskService.NewTask();
            }

            if (newTaskDefinition != null)
            {
                // Parallel lets a new run start while an earlier run of the same task is still
                // going.
                newTaskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;

                int majorProductVersion = VersionHelper.GetMajorProductVersion();

                // The name combines the major version with the local weekday, date and time to the
                // minute, so two tasks made in the same minute get the same name.
                string name = $"Run v{majorProductVersion} scan - {DateTime.Now:dddd, MMMM d, yyyy - h:mm tt}";

                EditTask(newTaskDefinition, name);
            }

            // The list is reloaded whether or not the dialogs were accepted.
            GetTaskList();
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private void StopCommandAction()
    {
        if (SelectedTask is null)
        {
            return;
        }

        // Stopping is only offered for a task in the Running state; any other state shows a
        // message and returns.
        if (SelectedTask.Task.State != TaskState.Running)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError("The selected task is not running.", null);
            return;
        }

        try
        {
            SelectedTask.Task.Stop();
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private void RunCommandAction()
    {
        if (SelectedTask is null)
        {
            return;
        }

        // Only the Ready state may run; running, queued, disabled and unknown tasks are rejected
        // with their state named in the message.
        if (SelectedTask.Task.State != TaskState.Ready)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError("The selected task is " + SelectedTask.State + ". Only tasks that are not running may be run", null);
            return;
        }

        try
        {
            SelectedTask.Task.Run();
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private void EditTaskCommandAction()
    {
        bool result = true;
        if (SelectedTask is null)
        {
            return;
        }

        if (SelectedTask.Task.State != TaskState.Ready)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError("The selected task is " + SelectedTask.State + ". Only tasks that are not running may be edited", null);
            return;
        }

        try
        {
            // The item is refreshed only when EditTask reports true, that is, when both dialogs
            // were accepted.
            if (EditTask(SelectedTask.Task.Definition, SelectedTask.Name) == result)
            {
                SelectedTask.Refresh();
            }
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private void RemoveTaskCommandAction()
    {
        if (SelectedTask is null)
        {
            return;
        }

        // Deletion is skipped only on an explicit false answer.
        if (ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.AskOkCancel("Are you sure you want to delete " + SelectedTask.Name + "?", null) == false)
        {
            return;
        }

        try
        {
            using (TaskService taskService = new TaskService())
            {
                // The task is deleted by name from the root folder; false suppresses the exception
                // when no task with that name exists.
                taskService.RootFolder.DeleteTask(SelectedTask.Name, false);
            }

            GetTaskList();
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
        }
    }

    private static void HelpCommandAction() => HelpDisplay.OpenUrl("https://product.example/help/scheduling-scans/");

    /// <summary>
    /// Returns false if either dialog is cancelled and true once both were accepted, whatever the
    /// registration outcome; the nullable return type never carries null here.
    /// </summary>
    private static bool? EditTask(TaskDefinition taskDefinition, string? taskName)
    {
        TaskDefinitionWindow taskDefinitionWindow = new TaskDefinitionWindow(taskDefinition)
        {
            Owner = System.Windows.Application.Current.MainWindow
        };
        if (((bool?)taskDefinitionWindow.ShowDialog()).GetValueOrDefault() != true)
        {
            return false;
        }

        CredentialsDialog credentialsDialog = new CredentialsDialog
        {
            Owner = System.Windows.Application.Current.MainWindow
        };

        if (((bool?)credentialsDialog.ShowDialog()).GetValueOrDefault() != true)
        {
            return false;
        }

        using TaskService taskService = new TaskService();

        // Highest run level needs scheduler version 1.2 or later; older schedulers keep the
        // definition's existing run level.
        if (taskService.HighestSupportedVersion >= new Version(1, 2))
        {
            taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;
        }

        try
        {
            // CreateOrUpdate replaces any task of the same name, and the Password logon type
            // stores the entered credentials so the task can run without that user logged on.
            taskService.RootFolder.RegisterTaskDefinition(
                taskName,
                taskDefinition,
                TaskCreation.CreateOrUpdate,
                credentialsDialog.GetUsername(),
                credentialsDialog.GetPassword(),
                TaskLogonType.Password);
        }
        catch (Exception ex)
        {
            ServiceLocator.GetInstance().GetServiceProvider().GetService<ErrorReporter>()?.ShowError(ex, null);
            // After a failed registration the error is shown and both dialogs reopen for the same
            // definition; the retry's result is ignored, so this call still returns true.
            EditTask(taskDefinition, taskName);
        }

        return true;
    }

    /// <summary>
    /// Runs on the UI thread, so the list cannot be rebuilt by GetTaskList while it is being
    /// enumerated here.
    /// </summary>
    private void _dispatcherTimer_Tick(object? sender, EventArgs e)
    {
        foreach (ScheduledTaskItem scheduledTask in ScheduledTaskList)
        {
            scheduledTask.Refresh();
        }
    }
}
