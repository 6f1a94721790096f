/*
 * Shows the Windows Task Scheduler tasks in the root folder that run this application and lets the
 * user create, edit, remove, run and stop them. RefreshTasks rebuilds the list through
 * AddTasksToList, and creating or editing both go through ScheduleTask, which shows a task dialog
 * and then a credentials dialog before registering the definition. SelectedTask is the shared
 * state the edit, remove, run and stop handlers act on, each first checking IsTaskSelected. A
 * DispatcherTimer refreshes next run times on the listed items every two seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;

namespace Permissions.Views;

public sealed class ScheduledTasksViewModel : PermissionsReporter.ViewModel.ViewModelBase
{
	public ScheduledTasksViewModel()
	{
		// RelayCommand is built here without a can-execute predicate, so selection is checked
		// inside each handler rather than by disabling buttons.
		this.NewTaskCommand = new RelayCommand(this.CreateTask);
		this.EditTaskCommand = new RelayCommand(this.EditTask);
		this.RemoveTaskCommand = new RelayCommand(this.RemoveTaskIfTrue);
		this.HelpCommand = new RelayCommand(ScheduledTasksViewModel.ShowHelp);
		this.RunCommand = new RelayCommand(this.RunTaskIfTrue);
		this.RefreshCommand = new RelayCommand(this.RefreshTasks);
		this.StopCommand = new RelayCommand(this.StopTaskIfTrue);
		this.ScheduledTaskList = new ObservableCollection<ScheduledTaskItem>();
		this.RefreshTasks();
		// The list is filled once before the timer starts. Each tick only refreshes next run times
		// on the existing items, so tasks added or removed outside this view appear only after
		// RefreshTasks runs.
		// The tick reaches the view model through a weak reference, so the running timer does not
		// keep it alive; the timer stops once the view model has been collected.
		WeakReference<ScheduledTasksViewModel> owner = new WeakReference<ScheduledTasksViewModel>(this);
		this.timer.Tick += (s, e) =>
		{
			if (owner.TryGetTarget(out ScheduledTasksViewModel? target))
			{
				target.RefreshGridView(s, e);
			}
			else
			{
				(s as DispatcherTimer)?.Stop();
			}
		};
		this.timer.Start();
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
		get
		{
			return this.selectedTask;
		}
		set
		{
			if (!ReferenceEquals(this.selectedTask, value))
			{
				this.selectedTask = value;
				// IsTaskSelected is derived from SelectedTask, so it is announced too; assigning
				// the same item again raises nothing because of the reference check.
				base.OnPropertyChanged("SelectedTask");
				base.OnPropertyChanged("IsTaskSelected");
			}
		}
	}

	public bool IsTaskSelected
	{
		get
		{
			return this.SelectedTask != null;
		}
	}

	public ObservableCollection<ScheduledTaskItem> ScheduledTaskList { get; set; }

	private static DialogService? GetDialogService()
	{
		return AppHost.GetCurrent().GetServiceProvider().GetService<DialogService>();
	}

	private void RefreshTasks()
	{
		// Clearing comes first, so if the scheduler query throws the list stays empty and only the
		// error dialog appears.
		this.ScheduledTaskList.Clear();
		try
		{
			using (DispatcherGuard guard = new DispatcherGuard())
			{
				using (TaskService taskService = new TaskService())
				{
					// Only tasks directly in the root folder are listed; AddTasksToList does not
					// descend into subfolders.
					this.AddTasksToList(taskService.RootFolder);
				}
			}
		}
		catch (Exception ex)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
		}
	}

	private void AddTasksToList(TaskFolder folder)
	{
		string appExePath = GlobalStrings.AppExePath;
		IEnumerable<Microsoft.Win32.TaskScheduler.Task> enumerable = from t in folder.Tasks
		where t.Definition.Actions.Count > 0 && t.Enabled
		select t;
		foreach (Microsoft.Win32.TaskScheduler.Task task in enumerable)
		{
			ExecAction? execAction = task.Definition.Actions.FirstOrDefault<Microsoft.Win32.TaskScheduler.Action>() as ExecAction;
			// Matching is a case-insensitive substring test on the executable's file name, so an
			// action path such as "C:\Tools\App.exe" matches when the file name is "app.exe",
			// wherever the file lives.
			if (execAction != null && execAction.Path.Contains(Path.GetFileName(appExePath), StringComparison.OrdinalIgnoreCase))
			{
				this.ScheduledTaskList.Add(new ScheduledTaskItem(task));
			}
		}
	}

	private void CreateTask()
	{
		try
		{
			TaskDefinition taskDefinition;
			using (TaskService taskService = new TaskService())
			{
				taskDefinition = taskService.NewTask();
			}
			if (taskDefinition != null)
			{
				// Parallel lets a new run start while an earlier instance of the same task is
				// still running.
				taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
				int majorVersion = VersionHelper.GetMajorProductVersion();
				// Minutes are the finest part of the name, so two tasks created within the same
				// minute get the same name and CreateOrUpdate replaces the first.
				string text = string.Format("AID_{0}_{1:yyMMdd_HHmm}", majorVersion, DateTime.Now);
				ScheduledTasksViewModel.ScheduleTask(taskDefinition, text);
			}
			// Runs whether the dialogs were confirmed or cancelled.
			this.RefreshTasks();
		}
		catch (Exception ex)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
		}
	}

	private void RunTask()
	{
		if (this.SelectedTask == null)
		{
			return;
		}
		// Only Ready tasks can run; the error text shows the item's State, such as Running or
		// Disabled.
		if (this.SelectedTask.Task.State != TaskState.Ready)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError("The selected task is in an unrunnable state: " + this.SelectedTask.State + ".", null);
			return;
		}
		try
		{
			this.SelectedTask.Task.Run(Array.Empty<string>());
		}
		catch (Exception ex)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
		}
	}

	private void UpdateTask()
	{
		if (this.SelectedTask == null)
		{
			return;
		}
		if (this.SelectedTask.Task.State != TaskState.Ready)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError("The selected task is in an unrunnable state: " + this.SelectedTask.State + ".", null);
			return;
		}
		try
		{
			// A null result counts as false, so the next run time is refreshed only when the
			// dialogs were confirmed.
			if (ScheduledTasksViewModel.ScheduleTask(this.SelectedTask.Task.Definition, this.SelectedTask.Name).GetValueOrDefault())
			{
				this.SelectedTask.RefreshNextRunTime();
			}
		}
		catch (Exception ex)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
		}
	}

	private void RemoveTask()
	{
		if (this.SelectedTask == null)
		{
			return;
		}
		// Only an explicit false cancels: if no DialogService is registered the expression is
		// null, null == false is false, and deletion proceeds unasked.
		if (ScheduledTasksViewModel.GetDialogService()?.ShowConfirmation("Are you sure you want to remove the following task?\n\n'" + this.SelectedTask.Name + "'", null) == false)
		{
			return;
		}
		try
		{
			using (TaskService taskService = new TaskService())
			{
				// Deletes by name from the root folder; false tells the library not to throw when
				// no task of that name exists.
				taskService.RootFolder.DeleteTask(this.SelectedTask.Name, false);
			}
			this.RefreshTasks();
		}
		catch (Exception ex)
		{
			ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
		}
	}

	private static void ShowHelp()
	{
		HelpLauncher.ShowTopic("Scheduling-Tasks-in-AID");
	}

	/// <summary>
	/// Cancelling the task dialog returns false, but cancelling the credentials dialog reopens the
	/// task dialog, so the loop ends only on a cancel or on accepted credentials.
	/// </summary>
	private static bool? ScheduleTask(TaskDefinition taskDef, string taskName)
	{
		bool? flag;
		CredentialsDialog credentialsDialog;
		do
		{
			flag = new ScheduledTaskDialog(taskDef)
			{
				Owner = Application.Current.MainWindow
			}.ShowDialog();
			if (!flag.GetValueOrDefault())
			{
				return new bool?(false);
			}
			credentialsDialog = new CredentialsDialog
			{
				Owner = Application.Current.MainWindow
			};
			flag = credentialsDialog.ShowDialog();
		}
		while (!flag.GetValueOrDefault());
		string username = credentialsDialog.GetUserName();
		string password = credentialsDialog.GetPassword();
		using (TaskService taskService = new TaskService())
		{
			// The run level is set only when the scheduler supports API version 1.2 or later.
			if (taskService.HighestSupportedVersion >= new Version(1, 2))
			{
				taskDef.Principal.RunLevel = TaskRunLevel.Highest;
			}
			try
			{
				// Password logon stores the given user name and password with the task.
				taskService.RootFolder.RegisterTaskDefinition(taskName, taskDef, TaskCreation.CreateOrUpdate, username, password, TaskLogonType.Password, null);
			}
			catch (Exception ex)
			{
				ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
				// After an error the whole dialog sequence starts again on the same definition;
				// its result is discarded and this call still returns true.
				ScheduledTasksViewModel.ScheduleTask(taskDef, taskName);
			}
		}
		return new bool?(true);
	}

	private void EditTask()
	{
		LanguageUtils.ExecIfTrue(delegate()
		{
			this.UpdateTask();
		}, () => this.IsTaskSelected);
	}

	private void RemoveTaskIfTrue()
	{
		LanguageUtils.ExecIfTrue(delegate()
		{
			this.RemoveTask();
		}, () => this.IsTaskSelected);
	}

	private void RunTaskIfTrue()
	{
		LanguageUtils.ExecIfTrue(delegate()
		{
			this.RunTask();
		}, () => this.IsTaskSelected);
	}

	private void StopTaskIfTrue()
	{
		LanguageUtils.ExecIfTrue(delegate()
		{
			if (this.SelectedTask == null)
			{
				return;
			}
			// Only a Running task can be stopped.
			if (this.SelectedTask.Task.State != TaskState.Running)
			{
				ScheduledTasksViewModel.GetDialogService()?.ShowError("The selected task is in an unstoppable state.", null);
				return;
			}
			try
			{
				this.SelectedTask.Task.Stop();
			}
			catch (Exception ex)
			{
				ScheduledTasksViewModel.GetDialogService()?.ShowError(ex, null);
			}
		}, () => this.IsTaskSelected);
	}

	/// <summary>
	/// Updates next run times on the items already listed; it neither adds nor removes tasks.
	/// </summary>
	private void RefreshGridView(object? s, EventArgs e)
	{
		foreach (ScheduledTaskItem scheduledTask in this.ScheduledTaskList)
		{
			scheduledTask.RefreshNextRunTime();
		}
	}

	private ScheduledTaskItem? selectedTask;

	/// <summary>
	/// ApplicationIdle priority means ticks are handled only when the dispatcher has no
	/// higher-priority work pending.
	/// </summary>
	private readonly DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle)
	{
		Interval = new TimeSpan(0, 0, 0, 0, 2000)
	};
}
