/// <summary>
/// Manages N work queues, one per worker. Each worker takes work from its own queue
/// first and, when that is empty, steals from the other queues. Work is complete when
/// all queues are empty and no worker is busy. Thread-safe.
/// </summary>
public sealed class WorkStealingDispatcher : IDisposable
{
    private readonly SynchronizedDeque<FolderSnapshot>[] _queues;  // Queue per worker
    private readonly Task[] _tasks;                 // The worker threads
    private readonly CancellationTokenSource _cts;  // Signals tasks to clean up and exit
    private readonly SemaphoreSlim _dataAvailable = new(0); // Counts items available across all queues

    private readonly Lock _doneCheckLock = new(); // Lock for the done check

    private Action<FolderSnapshot>? _processor;          // RunAndDrain() processor, processes items
    private int _activeWorkersCount;
    private volatile bool _isDone;          // Work complete flag
    private volatile int _pendingWork;      // Workers that have not exited yet

    public WorkStealingDispatcher(int count, CancellationToken ct = default)
    {
        // A count of zero or less still creates one queue and one worker.
        _queues = new SynchronizedDeque<FolderSnapshot>[Math.Max(1, count)];
        _tasks = new Task[_queues.Length];
        // The linked source lets the caller's token stop the workers, and IsDone can also cancel
        // it on its own when the work is finished.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        for (int i = 0; i < _queues.Length; i++)
        {
            _queues[i] = new();  // Create  N queues (one for each worker)
        }
    }

    /// <summary>
    /// Thread-local storage: which queue does this thread own?
    /// -1 = external thread
    /// 0 to _queues.Length-1 = worker threads
    /// </summary>
    private static readonly ThreadLocal<int> ThreadQueueIndex = new(() => -1);

    /// <summary>
    /// Add work from any thread (external or worker) to queue 0.
    /// </summary>
    public void Enqueue(FolderSnapshot item)
    {
        // Queue 0 is simply used. The worker threads will distribute
        // the work robustly and evenly across queues.
        _queues[0].PushFront(item);
        // Each release makes one permit on the semaphore for each item, which wakes one waiting
        // worker.
        _dataAvailable.Release();
    }

    /// <summary>
    /// Adds work to the calling worker's own queue, or to the least loaded
    /// queue when called from an external thread.
    /// </summary>
    public void EnqueueBalanced(FolderSnapshot item)
    {
        int myIndex = ThreadQueueIndex.Value;

        // ThreadQueueIndex is static, so a worker of a different dispatcher also has an index. The
        // range check keeps that index from pointing past this instance's queues.
        if (myIndex >= 0 && myIndex < _queues.Length)
        {
            // We're a worker thread - add to our own queue
            _queues[myIndex].PushFront(item);
        }
        else
        {
            // External thread - add to least loaded queue
            int minQueue = 0;
            int minAmount = _queues[0].Count;
            for (int i = 1; i < _queues.Length; i++)
            {
                int count = _queues[i].Count;
                // The comparison is strict, so a tie goes to the lower index. With all queues
                // empty, queue 0 is chosen.
                if (count >= minAmount)
                {
                    continue;
                }

                minAmount = count;
                minQueue = i;
            }
            _queues[minQueue].PushFront(item);
        }

        _dataAvailable.Release();
    }

    /// <summary>
    /// Start processing with the given processor.
    /// Spawns one task per queue and waits for all of them to finish.
    /// Each task owns its queue, pulls from it, and sweeps other queues for stealing.
    /// </summary>
    /// <param name="processor">Function that does actual processing work on queued items</param>
    /// <param name="addCallback">Receives the items still left in the queues after the workers exit</param>
    public void RunAndDrain(Action<FolderSnapshot> processor, Action<FolderSnapshot>? addCallback)
    {
        // Store the processor in a field so tasks can use it.
        _processor = processor;
        // Every worker decrements this in its finally block, so it is 0 once all workers have
        // exited.
        _pendingWork = _queues.Length;

        for (int i = 0; i < _queues.Length; i++)
        {
            int queueIndex = i;  // Capture for closure

            // If the token is already cancelled, a task may never start. WaitAll then throws
            // OperationCanceledException, and the handler below absorbs it.
            _tasks[i] = Task.Run(() => WorkerLoop(queueIndex), _cts.Token);
        }

        // Wait for all workers to exit their loops.
        try
        {
            Task.WaitAll(_tasks);
        }
        catch (AggregateException ex)
        {
            // Handle rethrows anything that is not a cancellation, so a real fault from a worker
            // still reaches the caller.
            ex.Handle((e) => e is OperationCanceledException); // Expected if cancelled
        }

        // Hand every item still left in the queues to the callback.
        if (addCallback is not null)
        {
            for (int i = 0; i < _queues.Length; i++)
            {
                // This runs after WaitAll, when no worker touches the queues anymore. An exception
                // from the callback skips that one item and draining goes on.
                while (_queues[i].TryPopFront(out var item) && item != null)
                {
                    try
                    {
                        addCallback(item);
                    }
                    catch
                    {
                        // Continue draining
                    }
                }
            }
        }
    }

    /// <summary>
    /// CORE TASK LOGIC with completion detection
    /// ═══════════════════════════════════════════
    ///
    /// Each worker runs this loop:
    /// 1. Try own queue first (hot cache)
    /// 2. If empty, steal from other queues
    /// 3. If everything empty, check if done
    /// 4. If done, exit gracefully
    /// 5. Otherwise wait briefly and retry
    /// </summary>
    private void WorkerLoop(int myQueueIndex)
    {
        // Register this thread as owning queue myQueueIndex
        ThreadQueueIndex.Value = myQueueIndex;

        var myQueue = _queues[myQueueIndex];
        var random = new Random(myQueueIndex + Environment.TickCount);
        // A worker counts as active while it holds or looks for work. It leaves the count only for
        // the idle check, so IsDone cannot see zero while another worker is still processing.
        Interlocked.Increment(ref _activeWorkersCount);

        try
        {
            while (!_cts.Token.IsCancellationRequested && !_isDone)
            {
                // 1. PROCESS WORK: Try to get work from own queue (hot cache)
                if (myQueue.TryPopFront(out var item) && item != null)
                {
                    Process(item);
                    continue;
                }

                // 2. STEAL WORK: No own work, steal from others.
                if (TryStealWork(myQueueIndex, random, out item) && item != null)
                {
                    Process(item);
                    continue;
                }

                // 3. DONE CHECK AND WAIT: No more work anywhere. Check if we should exit.
                Interlocked.Decrement(ref _activeWorkersCount);
                if (IsDone())
                {
                    break; // Exit loop
                }

                // Work not done yet, wait to be signaled.
                // This way, we avoid the CPU spinning wildly and wasting power (idle) when
                // work is not available yet, but work may be available later.
                // The Enqueue() methods will signal us to continue work.
                try
                {
                    // The wait is capped at 100 ms so an idle worker checks again for completion,
                    // even when no Release comes, for example after another worker has cancelled.
                    _dataAvailable.Wait(100, _cts.Token); // 100ms slices
                }
                catch (OperationCanceledException)
                {
                    break; // Token was cancelled, exit gracefully
                }

                // The worker counts itself active again before it retries to pop, which keeps the
                // count accurate while the idle check is running.
                Interlocked.Increment(ref _activeWorkersCount);
            }
        }
        catch (OperationCanceledException)
        {
            // Expected during cancellation
        }
        finally
        {
            // 4. Cleanup: decrement _activeWorkersCount
            int active;
            // The decrement is floored at zero. A worker that left through the idle branch has
            // already decremented, and must not push the count below zero.
            do
            {
                active = Volatile.Read(ref _activeWorkersCount);
            } while (active > 0 && Interlocked.CompareExchange(ref _activeWorkersCount, active - 1, active) != active);
            ThreadQueueIndex.Value = -1;
            Interlocked.Decrement(ref _pendingWork);
        }
    }

    /// <summary>
    /// Process an item by calling the caller's processor function.
    /// </summary>
    private void Process(FolderSnapshot item)
    {
        try
        {
            // Processor failures are swallowed so one bad folder does not stop the worker.
            // Out-of-memory and cancellation still get through.
            _processor?.Invoke(item);
        }
        catch (Exception ex) when (ex is not (OutOfMemoryException or OperationCanceledException))
        {
        }
    }

    /// <summary>
    /// Try to steal work from other queues.
    /// Sweeps all queues looking for work, skipping queue 'self'.
    /// </summary>
    private bool TryStealWork(int self, Random random, out FolderSnapshot? item)
    {
        item = null;
        // Stealing starts from a random victim so idle workers do not all pile onto the same
        // queue.
        int start = random.Next(_queues.Length);
        for (int i = 0; i < _queues.Length; i++)
        {
            int victim = (start + i) % _queues.Length;
            if (victim == self)
            {
                continue;
            }

            // The owner pops from the front and the thief from the back, so the two work on
            // opposite ends and rarely take the same item.
            if (_queues[victim].TryPopBack(out item))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Check if all work is complete.
    /// Work is complete when ALL queues are empty and no worker is active.
    /// </summary>
    private bool IsDone()
    {
        if (_isDone)
        {
            return true;
        }

        Lock.Scope scope = _doneCheckLock.EnterScope();
        try
        {
            if (_isDone)
            {
                return true;
            }
            // The count is read before and after the queue scan. A worker that takes an item
            // during the scan is caught by the second read.
            if (Volatile.Read(ref _activeWorkersCount) > 0)
            {
                return false;
            }

            for (int i = 0; i < _queues.Length; i++)
            {
                if (!_queues[i].IsEmpty)
                {
                    return false;
                }
            }

            if (Volatile.Read(ref _activeWorkersCount) > 0)
            {
                return false;
            }

            _isDone = true;
            // Cancelling wakes the workers that are blocked on the semaphore so they can exit at
            // once instead of waiting out their time slice.
            _cts.Cancel();
            return true;
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Dispose cancels and releases resources.
    /// </summary>
    public void Dispose()
    {
        _isDone = true;
        _cts.Cancel();    // Triggers tasks to exit cleanly
        // The token source is disposed without waiting for the tasks, so this must not run while
        // RunAndDrain is still in progress.
        _cts.Dispose();
        _dataAvailable.Dispose();
    }
}
