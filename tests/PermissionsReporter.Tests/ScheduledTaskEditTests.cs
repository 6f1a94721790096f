using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32.TaskScheduler;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Scheduled scans: the task editor's OK. The task definition normally comes from the
/// Windows Task Scheduler, which Linux lacks; an empty one stands in for it, and the task keeps its
/// own name so that no scheduler is asked whether the name is taken.
/// </summary>
public sealed class ScheduledTaskEditTests
{
    [Fact]
    public void Save_WithATriggerThatCannotBeBuilt_SendsTheErrorAndLeavesTheTaskUnsaved()
    {
        var definition = (TaskDefinition)RuntimeHelpers.GetUninitializedObject(typeof(TaskDefinition));
        var editor = new TaskEditViewModel(definition, "Nightly", "Nightly")
        {
            ProjectPath = "project.psp",
            ExportAsCsv = true,
            ExportCsvPath = "report.csv",
            TriggerType = TaskTriggerType.Monthly,
            DayOfMonth = 0,
        };
        var errors = new List<string>();
        var closeMessages = new List<TaggedValue>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<string>(recipient, (_, m) => errors.Add(m));
        WeakReferenceMessenger.Default.Register<TaggedValue>(recipient, (_, m) =>
        {
            if (m.GetPayload() == editor)
            {
                closeMessages.Add(m);
            }
        });
        try
        {
            editor.SaveCommand.Execute(null);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        // No message closes the dialog, which is what lets the scheduler window register the task,
        // and the scan action is not written.
        Assert.StartsWith("Error building scheduled task: ", Assert.Single(errors));
        Assert.Empty(closeMessages);
        Assert.Equal(0, definition.Actions.Count);
    }
}
