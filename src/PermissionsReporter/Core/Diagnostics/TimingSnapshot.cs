/*
 * Pairs a timing bucket with its summed elapsed time.
 */
namespace PermissionsReporter.Core.Diagnostics;

public readonly record struct TimingSnapshot(TimingBucket Bucket, TimeSpan Elapsed);
