namespace PermissionsReporter.Core.Diagnostics;

/// <summary>
/// The scan phases that ScanTiming sums; each value is an index into the per-thread totals.
/// </summary>
public enum TimingBucket
{
    AdResolution,
    GroupExpansion,
    TreeBuilder,
    UI_RESULTS_ADD
}
