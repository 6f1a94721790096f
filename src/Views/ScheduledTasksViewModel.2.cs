/*
 * Lists the enabled Task Scheduler tasks in the root folder whose first action runs this
 * application's executable. Commands create, edit, remove, run, stop and reload those tasks, and
 * the ones acting on a single task first check that a task is selected. Failures are reported
 * through the IDialogService resolved from the app host, when one is registered. Creating and
 * editing open a task editor and then a credentials dialog, then register the definition in the
 * root folder with password logon. A 1500 ms background DispatcherTimer, hooked through a weak
 * reference, refreshes every listed item while the view model is alive.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Views;

public sealed class ScheduledTasksViewModel : ViewModelBase {
    /// <summary>
    /// At Background priority, ticks run after higher-priority dispatcher work such as input and
    /// rendering.
    /// </summary>
    private readonly DispatcherTimer refreshTimer = new DispatcherTimer(DispatcherPriority.Background)
    {
        Interval = new TimeSpan(0, 0, 0, 0, 1500)
    };

    private RelayCommand newTaskCommand;

    private RelayCommand editTaskCommand;

    private RelayCommand removeTaskCommand;

    private RelayCommand helpCommand;

    private RelayCommand runCommand;

    private RelayCommand stopCommand;

    private RelayCommand refreshCommand;

    /// <summary>
    /// This field backs SelectedTask; null means no task is chosen.
    /// </summary>
    private ScheduledTaskItem? selectedTask;

    private ObservableCollection<ScheduledTaskItem> scheduledTaskList;

    public ScheduledTasksViewModel()
    {
        NewTaskCommand = new RelayCommand(CreateNewTask);
        EditTaskCommand = new RelayCommand(EditSelectedTask);
        RemoveTaskCommand = new RelayCommand(RemoveSelectedTask);
        HelpCommand = new RelayCommand(ShowHelp);
        // Run gets the same IsTaskSelected guard as Edit, Remove and Stop, written inline as a
        // lambda.
        RunCommand = new RelayCommand(delegate
        {
            LanguageUtils.ExecIfTrue(RunTask, () => IsTaskSelected);
        });
        RefreshCommand = new RelayCommand(LoadTasks);
        StopCommand = new RelayCommand(StopSelectedTask);
        // The list must exist before LoadTasks runs, because LoadTasks starts by clearing it.
        ScheduledTaskList = new ObservableCollection<ScheduledTaskItem>();
        LoadTasks();
        // The timer is wired and started only after the first load, so its ticks refresh tasks
        // that are already listed.
        AttachRefreshTimer(refreshTimer, this);
        refreshTimer.Start();
    }

    private void OnRefreshTimerTick(object? sender, EventArgs e)
    {
        // An exception from any item's Refresh ends the rest of this tick's loop and is discarded,
        // while the timer keeps running.
        try
        {
            foreach (var item in ScheduledTaskList)
            {
                item.Refresh();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Hooks the tick through a weak reference so the running timer does not keep the view model
    /// alive; the timer stops once the view model has been collected.
    /// </summary>
    private static void AttachRefreshTimer(DispatcherTimer timer, ScheduledTasksViewModel owner)
    {
        WeakReference<ScheduledTasksViewModel> weakOwner = new WeakReference<ScheduledTasksViewModel>(owner);
        timer.Tick += (sender, e) =>
        {
            // The lambda captures only the weak reference and the timer, never the owner itself.
            // Making the method static guarantees that no `this` is captured.
            if (weakOwner.TryGetTarget(out ScheduledTasksViewModel? target))
            {
                target.OnRefreshTimerTick(sender, e);
            }
            else
            {
                timer.Stop();
            }
        };
    }

    public RelayCommand NewTaskCommand
    {
        get
        {
            return newTaskCommand;
        }
        set
        {
            newTaskCommand = value;
        }
    }

    public RelayCommand EditTaskCommand
    {
        get
        {
            return editTaskCommand;
        }
        set
        {
            editTaskCommand = value;
        }
    }

    public RelayCommand RemoveTaskCommand
    {
        get
        {
            return removeTaskCommand;
        }
        set
        {
            removeTaskCommand = value;
        }
    }

    public RelayCommand HelpCommand
    {
        get
        {
            return helpCommand;
        }
        set
        {
            helpCommand = value;
        }
    }

    public RelayCommand RunCommand
    {
        get
        {
            return runCommand;
        }
        set
        {
            runCommand = value;
        }
    }

    public RelayCommand StopCommand
    {
        get
        {
            return stopCommand;
        }
        set
        {
            stopCommand = value;
        }
    }

    public RelayCommand RefreshCommand
    {
        get
        {
            return refreshCommand;
        }
        set
        {
            refreshCommand = value;
        }
    }

    public ScheduledTaskItem? SelectedTask
    {
        get
        {
            return selectedTask;
        }
        set
        {
            // Both notifications are raised only when the reference actually changes; assigning
            // the same item again does nothing.
            if (selectedTask != value)
            {
                selectedTask = value;
                OnPropertyChanged(ResourceStrings.GetString(1540923148));
                OnPropertyChanged(ResourceStrings.GetString(1540923167));
            }
        }
    }

    /// <summary>
    /// Every per-task command checks this value before it acts.
    /// </summary>
    public bool IsTaskSelected => SelectedTask is not null;

    public ObservableCollection<ScheduledTaskItem> ScheduledTaskList
    {
        get
        {
            return scheduledTaskList;
        }
        set
        {
            scheduledTaskList = value;
        }
    }

    private void LoadTasks()
    {
        // The clear happens before the try, so a failed scan leaves the list empty rather than
        // stale.
        ScheduledTaskList.Clear();
        try
        {
            using ProgressScope progressScope = new ProgressScope();
            using TaskService taskService = new TaskService();
            // Only the root folder's own tasks are examined; subfolders are not walked.
            AddTasksFromFolder(taskService.RootFolder);
        }
        catch (Exception ex)
        {
            AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void AddTasksFromFolder(TaskFolder folder)
    {
        // Matching uses only the executable's file name, so a task that launches the program from
        // another directory still counts.
        string fileName = Path.GetFileName(GlobalStrings.AppExePath);
        // Disabled tasks and tasks with no actions are filtered out before any action is
        // inspected.
        foreach (Microsoft.Win32.TaskScheduler.Task item in folder.Tasks.Where((Microsoft.Win32.TaskScheduler.Task task) => task.Definition.Actions.Count > 0 && task.Enabled))
        {
            // Only the first action is checked. It must be an ExecAction whose path contains the
            // file name, compared case-insensitively, so "C:\X\APP.EXE" matches app.exe.
            if (item.Definition.Actions.FirstOrDefault() is ExecAction execAction && execAction.Path.Contains(fileName, StringComparison.OrdinalIgnoreCase))
            {
                ScheduledTaskList.Add(new ScheduledTaskItem(item));
            }
        }
    }

    private void CreateNewTask()
    {
        try
        {
            TaskDefinition taskDefinition;
            using (TaskService taskService = new TaskService())
            {
                // The service is disposed right after creating the definition. ShowTaskEditor
                // later registers the definition through a new TaskService.
                taskDefinition = taskService.NewTask();
            }
            if (taskDefinition != null)
            {
                // The Parallel policy lets a new run start while an earlier instance of the same
                // task is still running.
                taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
                int majorProductVersion = VersionHelper.GetMajorProductVersion();
                // The name joins a resource prefix, the major product version, a resource
                // separator and the current time in a resource format, so each new task gets a
                // time-stamped name.
                string taskName = ResourceStrings.GetString(1540923188) + majorProductVersion + ResourceStrings.GetString(1540892688) + DateTime.Now.ToString(ResourceStrings.GetString(1540892696));
                ShowTaskEditor(taskDefinition, taskName);
            }
            // The list reloads whether or not the editor saved, so it reflects the scheduler
            // either way.
            LoadTasks();
        }
        catch (Exception ex)
        {
            AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
        }
    }

    private void StopTask()
    {
        if (SelectedTask != null)
        {
            // A stop request is refused with an error unless the task is currently Running.
            if (SelectedTask.Task.State != TaskState.Running)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ResourceStrings.GetString(1540923336), null);
                return;
            }
            try
            {
                SelectedTask.Task.Stop();
            }
            catch (Exception ex)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
            }
        }
    }

    private void RunTask()
    {
        if (SelectedTask == null)
        {
            AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ResourceStrings.GetString(1540923373), null);
        }
        else
        {
            // A run request is refused unless the task is Ready, and the error text embeds the
            // item's current State.
            if (SelectedTask.Task.State != TaskState.Ready)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ResourceStrings.GetString(1540923282) + SelectedTask.State + ResourceStrings.GetString(1540923326), null);
                return;
            }
            try
            {
                SelectedTask.Task.Run();
            }
            catch (Exception ex)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
            }
        }
    }

    private void EditTask()
    {
        if (SelectedTask != null)
        {
            // An edit is likewise allowed only while the task is Ready, so a running task is never
            // edited in place.
            if (SelectedTask.Task.State != TaskState.Ready)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ResourceStrings.GetString(1540922445) + SelectedTask.State + ResourceStrings.GetString(1540923326), null);
                return;
            }
            try
            {
                // Only a true result from the editor refreshes this one item; the list itself is
                // not reloaded.
                if (ShowTaskEditor(SelectedTask.Task.Definition, SelectedTask.Name) == true)
                {
                    SelectedTask.Refresh();
                }
            }
            catch (Exception ex)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
            }
        }
    }

    private void RemoveTask()
    {
        // Deletion goes ahead when the user confirms. It also goes ahead when no dialog service is
        // registered, because the null-conditional Confirm then yields null, which is not equal to
        // false.
        if (SelectedTask != null && AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.Confirm(ResourceStrings.GetString(1540922492) + SelectedTask.Name + ResourceStrings.GetString(1540922425), null) != false)
        {
            try
            {
                using TaskService taskService = new TaskService();
                // Deleting by name with exceptionOnNotExists set to false means a task that is
                // already gone raises no error. The list then reloads.
                taskService.RootFolder.DeleteTask(SelectedTask.Name, exceptionOnNotExists: false);
                LoadTasks();
            }
            catch (Exception ex)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
            }
        }
    }

    private static void ShowHelp()
    {
        HelpLauncher.ShowTopic(ResourceStrings.GetString(1540903432));
    }

    private static bool? ShowTaskEditor(TaskDefinition definition, string taskName)
    {
        // The loop runs until the editor is cancelled. Cancelling the credentials dialog reopens
        // the editor, and accepting it registers the definition and returns true.
        while (new TaskEditorDialog(definition)
        {
            Owner = Application.Current.MainWindow
        }.ShowDialog() == true)
        {
            CredentialsDialog credentialsDialog = new CredentialsDialog
            {
                Owner = Application.Current.MainWindow
            };
            if (credentialsDialog.ShowDialog() != true)
            {
                continue;
            }
            string userName = credentialsDialog.GetUserName();
            string password = credentialsDialog.GetPassword();
            using TaskService taskService = new TaskService();
            // The Highest run level is requested only when the scheduler's highest supported
            // version is at least 1.2.
            if (taskService.HighestSupportedVersion >= new Version(1, 2))
            {
                definition.Principal.RunLevel = TaskRunLevel.Highest;
            }
            try
            {
                // CreateOrUpdate overwrites an existing task of the same name, which is how an
                // edit saves over the selected task.
                taskService.RootFolder.RegisterTaskDefinition(taskName, definition, TaskCreation.CreateOrUpdate, userName, password, TaskLogonType.Password, null);
            }
            catch (Exception ex)
            {
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()?.ShowError(ex, null);
                ShowTaskEditor(definition, taskName);
            }
            return true;
        }
        return false;
    }

    private void EditSelectedTask()
    {
        // Hands EditTask and its selection condition CanEditTask to LanguageUtils.ExecIfTrue;
        // Remove and Stop follow the same pattern below.
        LanguageUtils.ExecIfTrue(EditTask, CanEditTask);
    }

    private bool CanEditTask()
    {
        return IsTaskSelected;
    }

    private void RemoveSelectedTask()
    {
        LanguageUtils.ExecIfTrue(RemoveTask, CanRemoveTask);
    }

    private bool CanRemoveTask()
    {
        return IsTaskSelected;
    }

    private void StopSelectedTask()
    {
        LanguageUtils.ExecIfTrue(StopTask, () => IsTaskSelected);
    }
}
