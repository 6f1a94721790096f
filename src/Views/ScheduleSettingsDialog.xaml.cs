/*
 * Schedule settings dialog. Its Guid attribute fixes GetType().GUID, the key WindowPlacementSaver
 * stores placements under.
 */
using System.Runtime.InteropServices;

namespace Views
{
	[Guid("5232B88E-7975-4497-B18C-361BA7E6FC5B")]
	public sealed partial class ScheduleSettingsDialog : DialogWindowBase
	{
		public ScheduleSettingsDialog()
		{
			this.InitializeComponent();
			this.AttachKeyHandler();
		}
	}
}
