// The program keeps process-wide state (Project.Instance, PermissionsStore, GlobalSettings, Logger) that
// many tests set up, so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
