using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter;
using PermissionsReporter.ViewModel;
using PermissionsReporter.CoreStd.Utility;

/// <summary>
/// Generic viewmodel shared between datagrid viewmodels
/// </summary>
public class AccumulatorViewModel : ViewModelBase
{
    private readonly IAccumulator mainDataCache; // The cache with the data.

    /// <summary>
    /// Creates the viewmodel and registers its message handlers
    /// </summary>
    /// <param name="newDataCache"></param>
    public AccumulatorViewModel(IAccumulator newDataCache)
    {
        mainDataCache = newDataCache;
        DataGridInit();
    }

    /// <summary>
    /// Initializes the datagrid message handlers.
    /// </summary>
    private void DataGridInit()
    {
        // Each ToggleState message starts a new accumulate on a worker task followed by a rebind.
        WeakReferenceMessenger.Default.Register<ToggleState>(this, RebindDataGridMessage);

        WeakReferenceMessenger.Default.Register<TaggedValue>(this, (recipient, message) =>
        {
            // Only the settings load tag matters here; all other tagged values are ignored.
            if (message.Tag == GenericKeys.UpdateGlobalSettings) // Settings were imported or reset
            {
                // The reset runs on the messenger thread under the lock used by
                // AccumulateWorker.
                lock (mainDataCache)
                {
                    mainDataCache.Reset(); // Reset the data cache
                }
                Rebind(); // Rebind the datagrid
            }
        });
    }

    /// <summary>
    /// Handler for the rebind message that rebinds the datagrid after the cache loads
    /// </summary>
    /// <param name="recipient"></param>
    /// <param name="message"></param>
    private void RebindDataGridMessage(object recipient, ToggleState message)
    {
        // Accumulate the data from the cache since the cache just updated
        _ = Task.Run(AccumulateWorker) // Run the accumulate in a separate task
            .ContinueWith(RebindCallback, TaskContinuationOptions.ExecuteSynchronously); // Rebind after
    }

    /// <summary>
    /// Runs the accumulate function on the data cache
    /// </summary>
    private void AccumulateWorker()
    {
        // The lock keeps two accumulate runs from overlapping when messages arrive close together.
        lock (mainDataCache)
        {
            mainDataCache.Accumulate(); // Accumulate the cache so that the UI can update
        }
    }

    /// <summary>
    /// Callback for the accumulate function to rebind the datagrid.
    /// </summary>
    /// <param name="appDataCacheUpdateTask"></param>
    private void RebindCallback(Task appDataCacheUpdateTask)
    {
        // Called after the accumulate task ends, whether it completed or faulted, and on the
        // thread that finished that task, which need not be the UI thread.
        Rebind(); // Rebind the new accumulated cache 
    }
}
