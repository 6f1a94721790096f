/*
 * Backs the event log window by exposing the shared logger's entries through a filtered collection
 * view. It also offers toggles that hide warnings or errors, counts by severity, and commands to
 * refresh, export, open help and copy the selected entry. Each toggle change runs through its
 * setter, which raises change notification and calls Refresh. Refresh makes the view re-run
 * FilterLogEntry against the new flags and sends a CommandMessage tagged "ViewLogWindow" on the
 * default weak-reference messenger. Saving runs a file dialog, hands the export to the logger, and
 * reports success through the dialog service or failure as an Exception message.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;

namespace Views
{
	public sealed class EventLogViewModel : global::PermissionsReporter.ViewModel.ViewModelBase
	{
		private global::CommunityToolkit.Mvvm.Input.RelayCommand refreshCommand;

		private global::CommunityToolkit.Mvvm.Input.RelayCommand saveLogCommand;

		private global::CommunityToolkit.Mvvm.Input.RelayCommand helpCommand;

		private CommunityToolkit.Mvvm.Input.RelayCommand showErrorsCommand;

		private CommunityToolkit.Mvvm.Input.RelayCommand showWarningsCommand;

		private CommunityToolkit.Mvvm.Input.RelayCommand copyErrorDetailsCommand;

		private PermissionsReporter.Core.Logging.LogEntry selectedLogEntry;

		private bool showErrors;

		private bool showWarnings;

		/// <summary>
		/// Both toggles start on. Because the backing fields start false, each assignment passes
		/// the setter's change check and runs Refresh once.
		/// </summary>
		public EventLogViewModel()
		{
			this.ShowErrors = true;
			this.ShowWarnings = true;
			this.RefreshCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(new System.Action(this.Refresh));
			this.SaveLogCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(new System.Action(EventLogViewModel.SaveLog));
			this.HelpCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(delegate()
			{
				HelpLauncher.OpenHelpDocUrl("work/view_event_log");
			});
			// The toggle commands flip the property rather than the field, so the setter's
			// notification and refresh still run.
			this.ShowErrorsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(delegate()
			{
				this.ShowErrors = !this.ShowErrors;
			});
			this.ShowWarningsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(delegate()
			{
				this.ShowWarnings = !this.ShowWarnings;
			});
			this.CopyErrorDetailsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(new System.Action(this.CopyErrorDetails));
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand RefreshCommand
		{
			get
			{
				return this.refreshCommand;
			}
			set
			{
				this.refreshCommand = value;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand SaveLogCommand
		{
			get
			{
				return this.saveLogCommand;
			}
			set
			{
				this.saveLogCommand = value;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand HelpCommand
		{
			get
			{
				return this.helpCommand;
			}
			set
			{
				this.helpCommand = value;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand ShowErrorsCommand
		{
			get
			{
				return this.showErrorsCommand;
			}
			set
			{
				this.showErrorsCommand = value;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand ShowWarningsCommand
		{
			get
			{
				return this.showWarningsCommand;
			}
			set
			{
				this.showWarningsCommand = value;
			}
		}

		public CommunityToolkit.Mvvm.Input.RelayCommand CopyErrorDetailsCommand
		{
			get
			{
				return this.copyErrorDetailsCommand;
			}
			set
			{
				this.copyErrorDetailsCommand = value;
			}
		}

		/// <summary>
		/// Raises change notification on every assignment, even when the same entry is set again.
		/// CopyErrorDetails reads this value.
		/// </summary>
		public PermissionsReporter.Core.Logging.LogEntry SelectedLogEntry
		{
			get
			{
				return this.selectedLogEntry;
			}
			set
			{
				this.selectedLogEntry = value;
				base.OnPropertyChanged("SelectedLogEntry");
			}
		}

		/// <summary>
		/// Returns the default view of the logger's entry collection, which WPF shares among all
		/// callers asking for that collection, and installs this instance's FilterLogEntry on it on
		/// every read. Refresh goes through this getter, so the filter is reinstalled before the
		/// view re-evaluates.
		/// </summary>
		public System.ComponentModel.ICollectionView LogEntries
		{
			get
			{
				System.ComponentModel.ICollectionView defaultView = System.Windows.Data.CollectionViewSource.GetDefaultView(PermissionsReporter.Core.Logging.Logger.Instance.LogEntries);
				defaultView.Filter = new System.Predicate<object>(this.FilterLogEntry);
				return defaultView;
			}
		}

		/// <summary>
		/// Formats the total entry count, so the title stays the same when toggles hide entries.
		/// </summary>
		public string WindowTitle
		{
			get
			{
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, PermissionsReporter.Strings.LogStrings.EventLogWindowTitleFormat, PermissionsReporter.Core.Logging.Logger.Instance.LogEntries.Count);
			}
		}

		/// <summary>
		/// Counts over the whole log and ignores the toggles. Each read walks every entry.
		/// </summary>
		public int WarningCount
		{
			get
			{
				return PermissionsReporter.Core.Logging.Logger.Instance.LogEntries.Count((PermissionsReporter.Core.Logging.LogEntry e) => e.Severity == PermissionsReporter.Core.Logging.LogEntry.ErrorSeverity.Warning);
			}
		}

		public int ErrorCount
		{
			get
			{
				return PermissionsReporter.Core.Logging.Logger.Instance.LogEntries.Count((PermissionsReporter.Core.Logging.LogEntry e) => e.Severity == PermissionsReporter.Core.Logging.LogEntry.ErrorSeverity.Error);
			}
		}

		public bool ShowErrors
		{
			get
			{
				return this.showErrors;
			}
			set
			{
				// The equality check stops a repeated assignment from refreshing the view and
				// resending the message.
				if (this.showErrors != value)
				{
					this.showErrors = value;
					base.OnPropertyChanged("ShowErrors");
					this.Refresh();
				}
			}
		}

		public bool ShowWarnings
		{
			get
			{
				return this.showWarnings;
			}
			set
			{
				if (this.showWarnings != value)
				{
					this.showWarnings = value;
					base.OnPropertyChanged("ShowWarnings");
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Does nothing when no entry is selected. The clipboard write goes through
		/// LanguageUtils.IgnoreErrors instead of being called directly.
		/// </summary>
		public void CopyErrorDetails()
		{
			if (this.SelectedLogEntry != null)
			{
				PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(new System.Action(this.CopySelectedEntryToClipboard));
			}
		}

		/// <summary>
		/// Re-evaluates the filter over every entry, sends the window message, then raises a change
		/// notification named FilteredLogEntries.
		/// </summary>
		private void Refresh()
		{
			this.LogEntries.Refresh();
			WeakReferenceMessenger.Default.Send<CommandMessage>(new CommandMessage("ViewLogWindow"));
			base.OnPropertyChanged("FilteredLogEntries");
		}

		/// <summary>
		/// Static, because it uses only the logger singleton and services. ShowDialog returns null
		/// or false on cancel, and GetValueOrDefault turns both into false, so nothing is written.
		/// </summary>
		private static void SaveLog()
		{
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.FileName = PermissionsReporter.Strings.LogStrings.DefaultExportFileName;
			saveFileDialog.DefaultExt = ".csv";
			saveFileDialog.Filter = GlobalStrings.CsvFileFilter;
			Microsoft.Win32.SaveFileDialog saveFileDialog2 = saveFileDialog;
			if (saveFileDialog2.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(saveFileDialog2.FileName))
			{
				try
				{
					// An exception from the export or from the success notice is not shown here.
					// It is sent as the message itself on the default messenger, for any recipient
					// registered for Exception.
					PermissionsReporter.Core.Logging.Logger.Instance.SaveLog(saveFileDialog2.FileName);
					DialogService service = ServiceHost.GetInstance().GetServiceProvider().GetService<DialogService>();
					service?.LogInformation(string.Format(PermissionsReporter.Strings.DialogStrings.EventLogSaved, saveFileDialog2.FileName), null);
				}
				catch (System.Exception e)
				{
					WeakReferenceMessenger.Default.Send<System.Exception>(e);
				}
			}
		}

		/// <summary>
		/// Example: with ShowWarnings false and ShowErrors true, a Warning entry returns false and
		/// is hidden, while an Error entry shows. Entries of any other severity, and items that are
		/// not LogEntry, always show.
		/// </summary>
		private bool FilterLogEntry(object item)
		{
			PermissionsReporter.Core.Logging.LogEntry logEntry = item as PermissionsReporter.Core.Logging.LogEntry;
			if (logEntry != null)
			{
				PermissionsReporter.Core.Logging.LogEntry.ErrorSeverity severity = logEntry.Severity;
				if (severity == PermissionsReporter.Core.Logging.LogEntry.ErrorSeverity.Warning)
				{
					return this.ShowWarnings;
				}
				if (severity == PermissionsReporter.Core.Logging.LogEntry.ErrorSeverity.Error)
				{
					return this.ShowErrors;
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Reached only through CopyErrorDetails, after its null check on SelectedLogEntry.
		/// </summary>
		private void CopySelectedEntryToClipboard()
		{
			System.Windows.Clipboard.SetText(this.SelectedLogEntry.GetClipboardString());
		}
	}
}
