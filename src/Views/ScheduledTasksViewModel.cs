/*
 * Lists scheduled tasks whose first action runs this application's executable and exposes commands
 * to create, edit, remove, run, stop and refresh them. A background timer refreshes every listed
 * task each 1.5 seconds until StopRefreshTimer is called. Creating and editing both go through
 * EditTaskDefinition, which cycles through a task dialog and a credentials dialog until it
 * registers the task or the user cancels. After a change the list is rebuilt by LoadTasks. Errors
 * go to a dialog service resolved from AppHost at each use; when none is registered, they pass
 * silently.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Views;
public sealed class ScheduledTasksViewModel : ViewModelBase
{
    private RelayCommand newTaskCommand;
    private RelayCommand editTaskCommand;
    private RelayCommand removeTaskCommand;
    private RelayCommand helpCommand;
    private RelayCommand runCommand;
    private RelayCommand stopCommand;
    private RelayCommand refreshCommand;
    private ScheduledTaskViewModel selectedTask;
    private ObservableCollection<ScheduledTaskViewModel> scheduledTaskList;

    /// <summary>
    /// Background priority lets ticks run on the UI thread after input and rendering work.
    /// </summary>
    private readonly DispatcherTimer refreshTimer = new(DispatcherPriority.Background) { Interval = new TimeSpan(0, 0, 0, 0, 1500) };

    /// <summary>
    /// ScheduledTaskList must exist before LoadTasks, because LoadTasks calls Clear on it; the
    /// timer starts right after the first load.
    /// </summary>
    public ScheduledTasksViewModel()
    {
        NewTaskCommand = new RelayCommand(CreateNewTask);
        EditTaskCommand = new RelayCommand(ExecuteEdit);
        RemoveTaskCommand = new RelayCommand(ExecuteRemove);
        HelpCommand = new RelayCommand(static () => HelpLauncher.OpenHelpLink("https://docs.microsoft.com/en-us/windows/win32/taskschd/taskschedulerschema-task-definition-interface"));
        RunCommand = new RelayCommand(ExecuteRun);
        RefreshCommand = new RelayCommand(LoadTasks);
        StopCommand = new RelayCommand(ExecuteStop);
        ScheduledTaskList = [];
        LoadTasks();
        refreshTimer.Tick += OnRefreshTimerTick;
        refreshTimer.Start();
    }

    /// <summary>
    /// A running DispatcherTimer is kept alive by the dispatcher and its handler holds this view
    /// model, so the owner calls this to end refreshing.
    /// </summary>
    public void StopRefreshTimer()
    {
        refreshTimer.Stop();
        refreshTimer.Tick -= OnRefreshTimerTick;
    }

    private void OnRefreshTimerTick(object sender, EventArgs e)
    {
        // An exception from any task's Refresh ends this tick quietly, and the tasks after it wait
        // until the next tick.
        try
        {
            foreach (var task in ScheduledTaskList)
            {
                task.Refresh();
            }
        }
        catch
        {
        }
    }

    public RelayCommand NewTaskCommand
    {
        get => newTaskCommand;
        set => newTaskCommand = value;
    }

    public RelayCommand EditTaskCommand
    {
        get => editTaskCommand;
        set => editTaskCommand = value;
    }

    public RelayCommand RemoveTaskCommand
    {
        get => removeTaskCommand;
        set => removeTaskCommand = value;
    }

    public RelayCommand HelpCommand
    {
        get => helpCommand;
        set => helpCommand = value;
    }

    public RelayCommand RunCommand
    {
        get => runCommand;
        set => runCommand = value;
    }

    public RelayCommand StopCommand
    {
        get => stopCommand;
        set => stopCommand = value;
    }

    public RelayCommand RefreshCommand
    {
        get => refreshCommand;
        set => refreshCommand = value;
    }

    /// <summary>
    /// Both notifications are raised because IsTaskSelected derives from SelectedTask; assigning
    /// the same value raises neither.
    /// </summary>
    public ScheduledTaskViewModel SelectedTask
    {
        get => selectedTask;
        set
        {
            if (selectedTask != value)
            {
                selectedTask = value;
                OnPropertyChanged("SelectedTask");
                OnPropertyChanged("IsTaskSelected");
            }
        }
    }

    public bool IsTaskSelected => SelectedTask != null;

    public ObservableCollection<ScheduledTaskViewModel> ScheduledTaskList
    {
        get => scheduledTaskList;
        set => scheduledTaskList = value;
    }

    /// <summary>
    /// The list is cleared first, so a failed load leaves it empty. Only tasks directly in the root
    /// folder are read, since AddTasksFromFolder does not descend into subfolders.
    /// </summary>
    private void LoadTasks()
    {
        ScheduledTaskList.Clear();
        try
        {
            using WaitCursorScope scope = new();
            using TaskService service = new();
            AddTasksFromFolder(service.RootFolder);
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void AddTasksFromFolder(TaskFolder folder)
    {
        string appExePath = GlobalStrings.AppExePath;
        // Only enabled tasks with at least one action qualify. Only the first action is checked:
        // it must be an ExecAction whose path contains the app's file name, ignoring case. That is
        // a substring test, so "App.exe" also matches a path ending in "MyApp.exe".
        foreach (Task task in folder.Tasks.Where(candidate => candidate.Definition.Actions.Count > 0 && candidate.Enabled))
        {
            if (task.Definition.Actions.FirstOrDefault() is ExecAction action && action.Path.Contains(Path.GetFileName(appExePath), StringComparison.OrdinalIgnoreCase))
            {
                ScheduledTaskList.Add(new ScheduledTaskViewModel(task));
            }
        }
    }

    private void CreateNewTask()
    {
        try
        {
            TaskDefinition definition;
            using (TaskService service = new())
            {
                // The service only creates the empty definition and is disposed before the dialogs
                // run; EditTaskDefinition opens its own service to register it.
                definition = service.NewTask();
            }

            if (definition != null)
            {
                // Parallel lets a new instance start while an earlier one is still running.
                definition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
                int majorVersion = VersionHelper.GetMajorProductVersion();
                // The default name is the major product version, a comma and a space, then today's
                // date as day.month.year with two-digit day and month.
                string taskName = $"{majorVersion}, {DateTime.Now:dd.MM.yyyy}";
                // A null original name marks a new task, so registration uses TaskCreation.Create;
                // the list is reloaded whether or not the user completes the dialogs.
                EditTaskDefinition(definition, taskName, null);
            }

            LoadTasks();
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void StopSelectedTask()
    {
        if (SelectedTask == null)
        {
            return;
        }

        // Stopping requires the Running state; any other state shows an error and stops nothing.
        if (SelectedTask.Task.State != TaskState.Running)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ValidationStrings.TaskNotRunning, null);
            return;
        }

        try
        {
            SelectedTask.Task.Stop();
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void RunSelectedTask()
    {
        if (SelectedTask == null)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ValidationStrings.NoTaskSelected, null);
            return;
        }

        // Running requires the Ready state; the error message includes the task's current State.
        if (SelectedTask.Task.State != TaskState.Ready)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(string.Format(ValidationStrings.TaskCannotRun, SelectedTask.State), null);
            return;
        }

        try
        {
            SelectedTask.Task.Run([]);
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void EditSelectedTask()
    {
        if (SelectedTask == null)
        {
            return;
        }

        // The task's name is passed as both the proposed and original name, so keeping it updates
        // the task in place; the list reloads only when the edit returns true.
        if (SelectedTask.Task.State != TaskState.Ready)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(string.Format(ValidationStrings.TaskCannotEdit, SelectedTask.State), null);
            return;
        }

        try
        {
            if (EditTaskDefinition(SelectedTask.Task.Definition, SelectedTask.Name, SelectedTask.Name))
            {
                LoadTasks();
            }
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void RemoveSelectedTask()
    {
        if (SelectedTask == null)
        {
            return;
        }

        // Only an explicit false from the confirmation cancels; with no dialog service the result
        // is null and the task is deleted without asking.
        if (AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ConfirmAction($"Delete task {SelectedTask.Name}?", null) == false)
        {
            return;
        }

        try
        {
            using (TaskService service = new())
            {
                // Deletes by name from the root folder, the same folder LoadTasks reads.
                service.RootFolder.DeleteTask(SelectedTask.Name, false);
            }

            LoadTasks();
        }
        catch (Exception ex)
        {
            AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    /// <summary>
    /// The name entered in the task dialog carries over between passes. Cancelling the task dialog
    /// returns false. Cancelling the credentials dialog reopens the task dialog. A registration
    /// error is shown and the task dialog reopens. A successful registration returns true.
    /// </summary>
    private static bool EditTaskDefinition(TaskDefinition definition, string taskName, string originalName)
    {
        string name = taskName;
        while (true)
        {
            TaskDialogView taskDialog = new(definition, name, originalName)
            {
                Owner = Application.Current.MainWindow
            };
            if (taskDialog.ShowDialog() != true)
            {
                break;
            }

            name = taskDialog.TaskName;
            CredentialsDialog detailsDialog = new() { Owner = Application.Current.MainWindow };
            if (detailsDialog.ShowDialog() != true)
            {
                continue;
            }

            string userId = detailsDialog.GetUserName();
            string password = detailsDialog.GetPassword();
            using (TaskService service = new())
            {
                // The highest run level is set only when the service supports scheduler version
                // 1.2 or later.
                if (service.HighestSupportedVersion >= new Version(1, 2))
                {
                    definition.Principal.RunLevel = TaskRunLevel.Highest;
                }

                TaskFolder rootFolder = service.RootFolder;
                // The comparison ignores case, so changing "Backup" to "backup" is not treated as
                // a rename.
                bool isRenamed = originalName != null && !name.Equals(originalName, StringComparison.OrdinalIgnoreCase);
                try
                {
                    // New and renamed tasks use Create, so an existing task with that name makes
                    // registration throw and the loop reopens the dialog; an unchanged name uses
                    // CreateOrUpdate to overwrite it in place.
                    TaskCreation creation = originalName == null | isRenamed
                        ? TaskCreation.Create
                        : TaskCreation.CreateOrUpdate;
                    _ = rootFolder.RegisterTaskDefinition(name, definition, creation, userId, password, TaskLogonType.Password);
                }
                catch (Exception ex)
                {
                    AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
                    continue;
                }

                // The old task is deleted only after the new name is registered, so a failed
                // registration leaves the original in place; a failed delete is reported but still
                // returns true.
                if (isRenamed)
                {
                    try
                    {
                        if (originalName != null)
                        {
                            rootFolder.DeleteTask(originalName, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
                    }
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Edit, Run and Stop are gated on CanEdit, CanRun and CanStop, which each return just
    /// IsTaskSelected; Remove uses the same check inline.
    /// </summary>
    private void ExecuteEdit() => LanguageUtils.ExecIfTrue(EditSelectedTask, CanEdit);

    private bool CanEdit() => IsTaskSelected;

    private void ExecuteRemove() => LanguageUtils.ExecIfTrue(RemoveSelectedTask, () => IsTaskSelected);

    private void ExecuteRun() => LanguageUtils.ExecIfTrue(RunSelectedTask, CanRun);

    private bool CanRun() => IsTaskSelected;

    private void ExecuteStop() => LanguageUtils.ExecIfTrue(StopSelectedTask, CanStop);

    private bool CanStop() => IsTaskSelected;
}
