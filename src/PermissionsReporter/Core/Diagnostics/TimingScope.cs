/*
 * Takes a Stopwatch timestamp when constructed and, on Dispose, adds the elapsed ticks to its
 * bucket in ScanTiming. As a ref struct it stays on the stack.
 */
using System.Diagnostics;

namespace PermissionsReporter.Core.Diagnostics;

public ref struct TimingScope
{
    private readonly TimingBucket bucket;
    private readonly long startTicks;

    public TimingScope(TimingBucket bucket)
    {
        this.bucket = bucket;
        startTicks = Stopwatch.GetTimestamp();
    }

    public void Dispose()
    {
        ScanTiming.Add(bucket, Stopwatch.GetTimestamp() - startTicks);
    }
}
