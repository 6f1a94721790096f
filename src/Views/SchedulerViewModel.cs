/*
 * Lists and manages scheduled tasks that launch this application, through the
 * Microsoft.Win32.TaskScheduler wrapper. The list is rebuilt from the scheduler's root folder on
 * construction, on the refresh command, and after creating, editing or removing a task. Between
 * rebuilds, a background timer reloads each listed item every 1.5 seconds. Commands act on
 * SelectedTask, and both creating and editing go through ModifyTaskDefinition, which runs the
 * setup and schedule dialogs and registers the result. Failures go to the service host's
 * DialogService when one is registered.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Model;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.CoreStd.ViewModel;
using PermissionsReporter.Extensions.ViewModel;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.View;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Views;

public sealed class SchedulerViewModel : PermissionsReporter.ViewModel.ViewModelBase {
    /// <summary>
    /// Background priority runs the periodic reload only after higher-priority dispatcher work such
    /// as input and rendering.
    /// </summary>
    private readonly DispatcherTimer dispatcherTimer = new(priority: DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(1500) };

    public SchedulerViewModel() {
        this.NewTaskCommand = new RelayCommand(this.NewTask);
        // Commands that need a selection pass IsTaskSelected as the condition to
        // LanguageUtils.ExecIfTrue alongside the action.
        this.EditTaskCommand = new RelayCommand(execute: () => LanguageUtils.ExecIfTrue(this.EditTask, () => this.IsTaskSelected));
        this.RemoveTaskCommand = new RelayCommand(execute: () => LanguageUtils.ExecIfTrue(this.RemoveTask, () => this.IsTaskSelected));
        this.HelpCommand = new RelayCommand(execute: () => HelpLauncher.ShowHelp("https://beta.permissionsreporter.com/help/nonadmin"));
        this.RunCommand = new RelayCommand(execute: () => LanguageUtils.ExecIfTrue(this.RunTask, () => this.IsTaskSelected));
        this.RefreshCommand = new RelayCommand(execute: () => this.RefreshAppTaskList());
        this.StopCommand = new RelayCommand(execute: () => LanguageUtils.ExecIfTrue(this.StopTask, () => this.IsTaskSelected));
        this.ScheduledTaskList = [];

        // The list is filled before the timer starts, so the first tick already has items to
        // reload.
        this.RefreshAppTaskList();

        // The tick reaches the view model through a weak reference, so the running timer does not
        // keep it alive; the timer stops once the view model has been collected.
        WeakReference<SchedulerViewModel> owner = new(target: this);
        this.dispatcherTimer.Tick += (sender, e) => {
            if (owner.TryGetTarget(target: out SchedulerViewModel? target)) {
                target.OnTick(sender: sender, e: e);
            }
            else {
                (sender as DispatcherTimer)?.Stop();
            }
        };
        this.dispatcherTimer.Start();
    }

    private void OnTick(Object? sender, EventArgs e) {
        // An exception from any item ends this tick's reloads; later items wait for the next tick,
        // 1.5 seconds on.
        try {
            foreach (TaskItemViewModel task in this.ScheduledTaskList) {
                task.Reload();
            }
        }
        catch {
            return;
        }
    }

    public RelayCommand NewTaskCommand { get; set; }
    public RelayCommand EditTaskCommand { get; set; }
    public RelayCommand RemoveTaskCommand { get; set; }
    public RelayCommand HelpCommand { get; set; }
    public RelayCommand RunCommand { get; set; }
    public RelayCommand StopCommand { get; set; }

    public RelayCommand RefreshCommand { get; set; }

    private TaskItemViewModel? selectedTask;

    public TaskItemViewModel? SelectedTask {
        get => this.selectedTask;
        set {
            if (this.selectedTask != value) {
                this.selectedTask = value;
                this.OnPropertyChanged(propertyName: nameof(this.SelectedTask));
                this.OnPropertyChanged(propertyName: nameof(this.IsTaskSelected));
            }
        }
    }

    public Boolean IsTaskSelected => this.SelectedTask is not null;

    public ObservableCollection<TaskItemViewModel> ScheduledTaskList { get; set; }

    private void RefreshAppTaskList() {
        // Clearing comes first, so if the scheduler cannot be read the list stays empty or holds
        // only the tasks added before the failure.
        this.ScheduledTaskList.Clear();

        try {
            using BusyScope busyScope = new BusyScope();
            using TaskService taskService = new TaskService();

            this.RecurseTaskList(taskFolder: taskService.RootFolder);
        }
        catch (Exception exception) {
            // GetService returns null when no DialogService is registered, and the error is then
            // dropped.
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
        }
    }

    /// <summary>
    /// Only the tasks directly in the given folder are read; subfolders are not visited.
    /// </summary>
    private void RecurseTaskList(TaskFolder taskFolder) {
        String assemblyLocation = GlobalStrings.AppExePath;

        // Disabled tasks and tasks without actions are skipped before the first action is
        // inspected.
        foreach (Task task in taskFolder.Tasks.Where(predicate: t => t.Definition.Actions.Count > 0 && t.Enabled)) {
            if (task.Definition.Actions.FirstOrDefault() is ExecAction execAction) {
                // Matching is a case-insensitive substring test on the executable's file name.
                // With an app path ending in App.exe, an action path ending in Tools\app.EXE
                // matches, as does any path that merely contains the name.
                if (execAction.Path.Contains(value: Path.GetFileName(path: assemblyLocation), comparisonType: StringComparison.OrdinalIgnoreCase)) {
                    this.ScheduledTaskList.Add(item: new TaskItemViewModel(task: task));
                }
            }
        }
    }

    private void NewTask() {
        try {
            TaskDefinition? taskDefinition;

            using (TaskService taskService = new TaskService()) {
                // This service only creates the empty definition; ModifyTaskDefinition opens its
                // own service to register it.
                taskDefinition = taskService.NewTask();
            }

            if (taskDefinition is not null) {
                // Parallel lets a new run start while an earlier one is still running.
                taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;

                Int32 productVersion = VersionHelper.GetMajorProductVersion();

                String description = $"Permissions Reporter {productVersion} automated task created by PermissionsReporter at {DateTime.Now:G}";

                // The generated description serves as the proposed task name. The result is
                // ignored because the list is refreshed whether or not the dialogs were cancelled.
                _ = ModifyTaskDefinition(taskDefinition: taskDefinition, taskName: description, oldName: null);
            }

            this.RefreshAppTaskList();
        }
        catch (Exception exception) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
        }
    }

    private void StopTask() {
        if (this.SelectedTask is not null) {
            // Stopping is allowed only when the scheduler state is Running; any other state gets a
            // message instead.
            if (this.SelectedTask.Task.State != TaskState.Running) {
                ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: ValidationStrings.TaskNotRunning);

                return;
            }

            try {
                this.SelectedTask.Task.Stop();
            }
            catch (Exception exception) {
                ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
            }
        }
    }

    private void RunTask() {
        if (this.SelectedTask is null) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: ValidationStrings.NoTaskSelected);

            return;
        }

        // Only a Ready task can be run; any other state produces a message naming that state.
        if (this.SelectedTask.Task.State != TaskState.Ready) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: String.Format(format: ValidationStrings.TaskCannotRun, arg0: this.SelectedTask.State));

            return;
        }

        try {
            this.SelectedTask.Task.Run();
        }
        catch (Exception exception) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
        }
    }

    private void EditTask() {
        if (this.SelectedTask is null) {
            return;
        }

        if (this.SelectedTask.Task.State != TaskState.Ready) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: String.Format(format: ValidationStrings.TaskCannotEdit, arg0: this.SelectedTask.State));

            return;
        }

        try {
            // The current name is passed as both new and old name, so registration updates in
            // place unless the user renames the task. The list is refreshed only when the dialogs
            // completed.
            if (ModifyTaskDefinition(
                    taskDefinition: this.SelectedTask.Task.Definition,
                    taskName: this.SelectedTask.Name,
                    oldName: this.SelectedTask.Name)) {
                this.RefreshAppTaskList();
            }
        }
        catch (Exception exception) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
        }
    }

    private void RemoveTask() {
        if (this.SelectedTask is null) {
            return;
        }

        // A No answer stops the removal.
        if (ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.ShowYesNo(
                message: $"{"Are you sure you want to remove the selected task"} \"{this.SelectedTask.Name}\"?") == false) {
            return;
        }

        try {
            using TaskService taskService = new TaskService();

            // With exceptionOnNotExists false, a task already gone from the root folder is not an
            // error, and the list refresh still runs.
            taskService.RootFolder.DeleteTask(name: this.SelectedTask.Name, exceptionOnNotExists: false);

            this.RefreshAppTaskList();
        }
        catch (Exception exception) {
            ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
        }
    }

    /// <summary>
    /// Runs the setup dialog, then the schedule dialog, until a task is registered or the setup
    /// dialog is not confirmed. Returns true only after registration succeeds.
    /// </summary>
    private static Boolean ModifyTaskDefinition(
        TaskDefinition    taskDefinition,
        String?           taskName,
        String?           oldName) {
        while (true) {
            SchedulerTaskSetup parametersWindow = new SchedulerTaskSetup(
                                                      taskDefinition,
                                                      taskName,
                                                      oldName) {
                                                      Owner = Application.Current.MainWindow
                                                  };

            // Any result other than true from the setup dialog ends the method with false.
            Boolean? show = parametersWindow.ShowDialog();

            if (show != true) {
                return false;
            }

            // The entered name is kept, so if the schedule dialog is cancelled the loop reopens
            // the setup dialog with it.
            taskName = parametersWindow.TaskName;

            SchedulerSetDatetime scheduleWindow = new SchedulerSetDatetime { Owner = Application.Current.MainWindow };

            if (scheduleWindow.ShowDialog() == true) {
                String schedule = scheduleWindow.GetSchedule();
                String timeSpan = scheduleWindow.GetTimeSpan();

                using TaskService taskService = new TaskService();

                // RunLevel is set only when the scheduler reports version 1.2 or higher.
                if (taskService.HighestSupportedVersion >= new Version(major: 1, minor: 2)) {
                    taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;
                }

                TaskFolder? folder = taskService.RootFolder;

                // Names compare case-insensitively. With oldName Weekly, Weekly or weekly counts
                // as unchanged and updates in place, while Monthly counts as a rename.
                Boolean nameHasChanged = oldName is not null && !taskName.Equals(value: oldName, comparisonType: StringComparison.OrdinalIgnoreCase);

                try {
                    // New and renamed tasks use Create, which fails if a task of that name already
                    // exists rather than overwriting it.
                    TaskCreation taskCreation = oldName is null || nameHasChanged
                                                    ? TaskCreation.Create
                                                    : TaskCreation.CreateOrUpdate;

                    folder.RegisterTaskDefinition(
                        path: taskName,
                        definition: taskDefinition,
                        createType: taskCreation,
                        userId: schedule,
                        password: timeSpan,
                        logonType: TaskLogonType.Password);
                }
                catch (Exception exception) {
                    ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);

                    // A registration error is shown, and the loop starts over at the setup dialog
                    // with the same definition.
                    continue;
                }

                // The old task is deleted only after the new name is registered, so a failed
                // registration never loses it. A failed deletion is reported, but the method still
                // returns true.
                if (nameHasChanged) {
                    try {
                        if (oldName is not null) {
                            folder.DeleteTask(name: oldName, exceptionOnNotExists: false);
                        }
                    }
                    catch (Exception exception) {
                        ServiceHost.Current.ServiceProvider.GetService<DialogService>()?.HandleException(ex: exception);
                    }
                }

                return true;
            }
        }
    }
}
