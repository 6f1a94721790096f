/*
 * Holds the five panels that MainWindow2 switches between and saves or restores the column layouts
 * of four of them. Each call uses a new GridViewPersistenceHelper and the current major product
 * version. ownerView is shown by LoadPermissions but takes no part in layout saving or restoring.
 */
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Utility;

namespace Views
{
    public partial class MainWindow2
    {
        /// <summary>
        /// Field initializers run before the constructor body, so MainWindow2's constructor can
        /// assign these panels' DataContext.
        /// </summary>
        private readonly GridLayoutView folderPermissionsView = new();
        private readonly SharePermissionsPanel sharePermissionsView = new();
        private readonly FilePermissionsPanel filePermissionsView = new();
        private readonly OwnerPermissionsPanel ownerView = new();
        private readonly PrincipalPermissionsPanel principalPermissionsView = new();

        /// <summary>
        /// Called from the Loaded handler. The panels are restored in sequence, so an exception
        /// from one skips those after it.
        /// </summary>
        private void LoadColumns()
        {
            var helper = new GridViewPersistenceHelper();
            var majorProductVersion = VersionHelper.GetMajorProductVersion();

            folderPermissionsView.RestoreLayout(helper, majorProductVersion);
            filePermissionsView.RestoreLayout(helper, majorProductVersion);
            principalPermissionsView.RestoreLayout(helper, majorProductVersion);
            sharePermissionsView.RestoreLayout(helper, majorProductVersion);
        }

        /// <summary>
        /// Called while closing, after IsShuttingDown is set, in the same panel order as
        /// LoadColumns.
        /// </summary>
        private void SaveColumns()
        {
            var majorProductVersion = VersionHelper.GetMajorProductVersion();
            var helper = new GridViewPersistenceHelper();

            folderPermissionsView.SaveLayout(helper, majorProductVersion);
            filePermissionsView.SaveLayout(helper, majorProductVersion);
            principalPermissionsView.SaveLayout(helper, majorProductVersion);
            sharePermissionsView.SaveLayout(helper, majorProductVersion);
        }
    }
}
