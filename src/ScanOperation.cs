/*
 * Tracks one scan of a project: it keeps the local start time, a cancellation source whose token
 * is handed to the scan, and an optional completion time. ElapsedTime counts to the present until
 * MarkCompleted stores the completion time, then counts to that time; calling MarkCompleted again
 * moves the end time forward.
 */
using System;
using System.Threading;
using PermissionsReporter.Model;

public sealed class ScanOperation
{
    private DateTime m_completedTime;
    private readonly Project m_project;
    private readonly CancellationTokenSource m_cancellationTokenSource;
    private readonly DateTime m_startTime;

    public ScanOperation(Project project)
    {
        m_completedTime = DateTime.MinValue;
        m_project = project;
        m_cancellationTokenSource = new CancellationTokenSource();
        m_startTime = DateTime.Now;
    }

    public Project Project => m_project;

    public CancellationTokenSource GetCancellationSource()
    {
        return m_cancellationTokenSource;
    }

    public CancellationToken GetCancellationToken()
    {
        return GetCancellationSource().Token;
    }

    public TimeSpan ElapsedTime
    {
        get
        {
            // The completion time stays at DateTime.MinValue until MarkCompleted runs, so this
            // test is false during the scan and the clock keeps running.
            if (m_completedTime > GetStartTime())
                return m_completedTime - GetStartTime();

            return DateTime.Now - GetStartTime();
        }
    }

    public DateTime GetStartTime()
    {
        return m_startTime;
    }

    public void MarkCompleted()
    {
        m_completedTime = DateTime.Now;
    }
}
