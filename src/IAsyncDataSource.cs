/*
 * Declares an asynchronous data source that can be validated, asked for status and summary text,
 * sent a report with attachments and a retry count, and closed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IAsyncDataSource
{
    Task<bool> ValidateAsync(CancellationToken cancellationToken);
    Task<string> GetStatusAsync(CancellationToken cancellationToken);
    Task SubmitReportAsync(string sender, string recipient, string subject, string body, IEnumerable<string> attachments, int retryCount);
    Task<string> GetSummaryAsync(CancellationToken cancellationToken);
    void Close();
}
