/*
 * Wraps a Windows Task Scheduler task for data binding, exposing its name, run times, first
 * trigger, localized state, progress visibility and a project option parsed from its first action.
 * Every property reads straight from the wrapped Task. Refresh swaps in a freshly fetched task and
 * then raises change notifications for all properties.
 */
using System.Windows;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Task = Microsoft.Win32.TaskScheduler.Task;
public sealed class ScheduledTaskViewModel: ObservableObject {
    private Task task;
    private DateTime neverRunTime;
    public ScheduledTaskViewModel(Task task) {
        this.task = task;
        // Sentinel that LastRunTime compares against.
        neverRunTime = new DateTime(1999, 11, 30);
    }
    public Task Task {
        get {
            return task;
        }
        set {
            task = value;
        }
    }
    public string Name {
        get {
            return Task.Name;
        }
    }
    public DateTime LastRunTime {
        get {
            // A LastRunTime equal to the sentinel becomes DateTime.MinValue. Any other value
            // passes through unchanged.
            if (!(Task.LastRunTime == neverRunTime)) {
                return Task.LastRunTime;
            }
            return DateTime.MinValue;
        }
    }
    public DateTime NextRunTime {
        get {
            return Task.NextRunTime;
        }
    }
    public string ScheduleSummary {
        get {
            // Only the first trigger is described. A task without triggers gives an empty string.
            if (Task.Definition.Triggers.Count <= 0) {
                return string.Empty;
            }
            return Task.Definition.Triggers[0].ToString();
        }
    }
    public string State {
        get {
            string text;
            TaskState state = Task.State;
            // The five known states map to localized strings. Any other state falls back to its
            // enum name.
            switch (state) {
            case TaskState.Unknown:
                text = EnumStrings.TaskStateUnknown;
                break;
            case TaskState.Disabled:
                text = EnumStrings.TaskStateDisabled;
                break;
            case TaskState.Queued:
                text = EnumStrings.TaskStateQueued;
                break;
            case TaskState.Ready:
                text = EnumStrings.TaskStateReady;
                break;
            case TaskState.Running:
                text = EnumStrings.TaskStateRunning;
                break;
            default:
                text = Task.State.ToString();
                break;
            }
            return text;
        }
    }
    public Visibility ProgressVisibility {
        get {
            if (Task.State != TaskState.Running) {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }
    public string Project {
        get {
            ExecAction? action = Task.Definition.Actions[0] as ExecAction;
            string? project;
            // This applies only when the first action is an ExecAction. Its path and arguments are
            // joined with resource text into one command line, which is parsed for a named option.
            // The option's value is returned, or an empty string when it is absent.
            if (action != null && new CommandLineParser(ResourceStringLoader.GetString(401144185) + action.Path + ResourceStringLoader.GetString(401184140) + action.Arguments).TryGetOption(ResourceStringLoader.GetString(401143302), out project)) {
                return project;
            }
            return string.Empty;
        }
    }
    public void Refresh() {
        // A new TaskService is created on each call and disposed in finally, even if the lookup
        // throws.
        TaskService service = new TaskService();
        try {
            Task? current = service.GetTask(Task.Path);
            // If no task is found at the path any more, the old Task stays and no notifications
            // are raised.
            if (current != null) {
                Task = current;
                // The Task setter raises no notification itself, so this call is what updates the
                // bound properties.
                NotifyAllProperties();
            }
        } finally {
            service.Dispose();
        }
    }
}
