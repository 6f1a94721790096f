/*
 * Converts work counts into percentages and reports them through an optional IProgress with the
 * current operation name, reporting only when the whole-number percentage changes. Starting an
 * operation or finalizing resets the last percentage so that a report always follows. Completed
 * work is not reset between operations.
 */
using System;

public sealed class ProgressTracker
{
    private IProgress<ScanTarget>? m_progress;
    private long m_totalWork;
    private long m_completedWork;
    private int m_lastPercentage;
    private string m_operation;
    private bool m_isFinalizing;

    public ProgressTracker(IProgress<ScanTarget>? progress)
    {
        m_progress = progress;
        m_lastPercentage = -1;
        m_operation = string.Empty;
    }

    public void SetTotalWork(long totalWork)
    {
        // Negative totals are stored as zero, which makes every report 0 percent.
        m_totalWork = Math.Max(totalWork, 0L);
    }

    public void StartOperation(string operation)
    {
        m_operation = operation;
        m_isFinalizing = false;
        m_lastPercentage = -1;
        ReportIfChanged();
    }

    public void StartFinalizing(string operation)
    {
        m_operation = operation;
        m_isFinalizing = true;
        m_lastPercentage = -1;
        ReportIfChanged();
    }

    public void AddCompletedWork(long completedWork)
    {
        m_completedWork += completedWork;
        ReportIfChanged();
    }

    public void CompleteOperation()
    {
        if (m_progress == null)
            return;

        m_isFinalizing = false;
        // Storing 100 keeps a later AddCompletedWork that also computes 100 from reporting again.
        m_lastPercentage = 100;
        m_progress.Report(new ScanTarget(m_operation, 100, false));
    }

    private void ReportIfChanged()
    {
        if (m_progress == null)
            return;

        // Integer percentage capped at 100; for example, 3 completed of 200 gives 300 / 200 = 1,
        // and a zero total gives 0.
        int percentage = m_totalWork > 0L ? (int)Math.Min(m_completedWork * 100L / m_totalWork, 100L) : 0;
        if (percentage != m_lastPercentage)
        {
            m_lastPercentage = percentage;
            m_progress.Report(new ScanTarget(m_operation, percentage, m_isFinalizing));
        }
    }
}
