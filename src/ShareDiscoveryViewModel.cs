using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using Microsoft.Win32;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using DelegateCommand = Telerik.Windows.Controls.DelegateCommand;

public sealed partial class ShareDiscoveryViewModel : ViewModelBase
{
	/// <summary>
	/// Accepted between entries in both server and domain lists; spaces are not separators, so "a
	/// b" stays one name.
	/// </summary>
	private static readonly char[] ServerNameSeparators = { ',', ';', '|' };
	#region Commands

	/// <summary>
	///		Clear discovered shares.
	/// </summary>
	public ICommand ClearDiscoveredSharesCommand
	{
		get => _clearDiscoveredSharesCommand;
		set => _clearDiscoveredSharesCommand = value;
	}
	private ICommand _clearDiscoveredSharesCommand;

	/// <summary>
	///		Select all shares.
	/// </summary>
	public ICommand SelectAllSharesCommand
	{
		get => _selectAllSharesCommand;
		set => _selectAllSharesCommand = value;
	}
	private ICommand _selectAllSharesCommand;

	/// <summary>
	///		Deselect all shares.
	/// </summary>
	public ICommand DeselectAllSharesCommand
	{
		get => _deselectAllSharesCommand;
		set => _deselectAllSharesCommand = value;
	}
	private ICommand _deselectAllSharesCommand;
	#endregion

	/// <summary>
	///		Get the collection of environment variables for the current user.
	/// </summary>
	public IEnumerable<string> EnvironmentVariableNames
	{
		get
		{
			// Offers only variables whose value is an existing directory, as %NAME% tokens that
			// ResolveSharePaths passes through unchanged.
			foreach (DictionaryEntry de in Environment.GetEnvironmentVariables())
			{
				if (!(de.Value is string value) || !Directory.Exists(value))
					continue;

				if (!(de.Key is string key))
					continue;

				yield return $"%{key}%";
			}
		}
	}

	/// <summary>
	///		Indicates whether the view model is discovering shares.
	/// </summary>
	public bool IsDiscoveringShares
	{
		get => _isDiscoveringShares;
		set
		{
			if (_isDiscoveringShares == value)
			{
				return;
			}

			_isDiscoveringShares = value;
			OnPropertyChanged(nameof(IsDiscoveringShares));
		}
	}
	private bool _isDiscoveringShares;

	/// <summary>
	///		Path to folder to report on.
	/// </summary>
	public string FolderPath
	{
		get => _folderPath;
		set
		{
			// Null or empty input is ignored, so the path can never be cleared through this
			// setter.
			if (_folderPath == value || string.IsNullOrEmpty(value))
				return;

			_folderPath = value.Trim();

			// Persisting is best effort; a settings failure must not stop the property change.
			LanguageUtils.IgnoreErrors(() =>
			{
				var result = _folderPath;
				AppSettings.SetPrimaryText(result);
				return result;
			});

			OnPropertyChanged(nameof(FolderPath));

			// Only existing folders enter the history, which keeps the most recent first and at
			// most ten entries.
			if (Directory.Exists(_folderPath))
			{
				// The match ignores case, but Remove compares exactly, so a case-variant entry may
				// remain as a duplicate.
				if (FolderPathHistory.Contains(_folderPath, StringComparer.OrdinalIgnoreCase))
				{
					FolderPathHistory.Remove(_folderPath);
				}

				FolderPathHistory.Insert(0, _folderPath);

				while (FolderPathHistory.Count > 10)
				{
					FolderPathHistory.RemoveAt(FolderPathHistory.Count - 1);
				}

				LanguageUtils.IgnoreErrors(() =>
				{
					var result = FolderPathHistory.ToList();
					AppSettings.SetDistinctEntries(result);
					return result;
				});
			}

			OnPropertyChanged(nameof(FolderPathHistory));
		}
	}
	private string _folderPath;

	/// <summary>
	///		Folder paths to report on.
	/// </summary>
	public ObservableDispatchedCollection<string> FolderPathHistory
	{
		get => _folderPathHistory;
		set
		{
			// Assumes a non-null value; the instance is refilled in place so bindings keep the
			// same collection.
			if (_folderPathHistory.SequenceEqual(value))
				return;

			_folderPathHistory.Clear();
			_folderPathHistory.ReplaceItems(value, false);

			OnPropertyChanged(nameof(FolderPathHistory));
		}
	}
	private ObservableDispatchedCollection<string> _folderPathHistory = new();

	/// <summary>
	///		Path to file containing folders to report on.
	/// </summary>
	public string ImportFilePath
	{
		get => _importFilePath;
		set
		{
			if (_importFilePath == value)
				return;

			// Throws on null; the stored value is trimmed while the untrimmed value is persisted.
			_importFilePath = value.Trim();

			LanguageUtils.IgnoreErrors(() =>
			{
				var result = value;
				AppSettings.SetSecondaryText(result);
				return result;
			});

			OnPropertyChanged(nameof(ImportFilePath));
		}
	}
	private string _importFilePath;

	/// <summary>
	///		Server names to enumerate shares from.
	/// </summary>
	public string ServerNames
	{
		get => _serverNames;
		set
		{
			var trimmedValue = value;
			if (_serverNames == trimmedValue)
				return;

			// The comparison is against the untrimmed value, so re-entering the same text with
			// spaces raises the change again.
			_serverNames = trimmedValue.Trim();

			LanguageUtils.IgnoreErrors(() =>
				{
					var result = trimmedValue;
					AppSettings.SetMachineName(result);
					return result;
				});

			OnPropertyChanged(nameof(ServerNames));
		}
	}
	private string _serverNames;

	/// <summary>
	///		Domain(s) to enumerate shares from.
	/// </summary>
	public string DomainNames
	{
		get => _domainNames;
		set
		{
			var trimmedValue = value;
			if (_domainNames == trimmedValue)
				return;

			_domainNames = trimmedValue.Trim();

			LanguageUtils.IgnoreErrors(() =>
				{
					var result = trimmedValue;
					AppSettings.SetUserDomainName(result);
					return result;
				});

			OnPropertyChanged(nameof(DomainNames));
		}
	}
	private string _domainNames;

	/// <summary>
	///		Enumerated shares.
	/// </summary>
	public ObservableDispatchedCollection<ShareEntry> SharePaths { get; private set; }

	/// <summary>
	///		Set the check state for all shares.
	/// </summary>
	public void SetAllSharesChecked(bool state)
	{
		foreach (var sharePath in SharePaths)
		{
			sharePath.IsChecked = state;
		}
	}

	/// <summary>
	///		Reset the collection of enumerated shares.
	/// </summary>
	public void ClearSharePaths()
	{
		SharePaths.Clear();
	}

	/// <summary>
	///		Cancellation token source for share enumeration.
	/// </summary>
	private CancellationTokenSource ShareDiscoveryCancellationTokenSource { get; set; } = new();

	/// <summary>
	///		Indicates whether cancellation has not been requested.
	/// </summary>
	public bool IsNotCancellationRequested => !ShareDiscoveryCancellationTokenSource.IsCancellationRequested;

	/// <summary>
	///		Cancel the share enumeration task.
	/// </summary>
	public void CancelDiscovery()
	{
		ShareDiscoveryCancellationTokenSource.Cancel();
		OnPropertyChanged(nameof(IsNotCancellationRequested));
	}

	/// <summary>
	///		Enumerate shares on servers asynchronously.
	/// </summary>
	public Task StartShareDiscovery()
	{
		return Task.Run(DiscoverShares);
	}

	/// <summary>
	///		Prompt the user to select a folder.
	/// </summary>
	public void BrowseFolder()
	{
		var folderBrowserDialog = new OpenFolderDialog
		{
			Title = Messages.SelectFolderToReport
		};

		if (!string.IsNullOrEmpty(FolderPath) && !PathCommon.IsPathUnc(FolderPath) && PathCommon.GetFileExistsLong(FolderPath))
		{
			folderBrowserDialog.InitialDirectory = FolderPath;
		}

		if (folderBrowserDialog.ShowDialog() == true)
		{
			FolderPath = folderBrowserDialog.FolderName;
		}
	}

	/// <summary>
	///		Prompt the user to select a file.
	/// </summary>
	public void BrowseImportFile()
	{
		var openFileDialog = new OpenFileDialog();
		openFileDialog.Filter = DialogFilters.TextFiles;

		if ((openFileDialog.ShowDialog() == true) &&
			!string.IsNullOrEmpty(openFileDialog.FileName))
		{
			ImportFilePath = openFileDialog.FileName;
		}
	}

	/// <summary>
	///		Prompt the user to select a file.
	/// </summary>
	public void LoadServerNamesFromFile()
	{
		var openFileDialog = new OpenFileDialog();
		openFileDialog.Filter = DialogFilters.TextFiles;

		if ((openFileDialog.ShowDialog() == true) &&
			!string.IsNullOrEmpty(openFileDialog.FileName))
		{
			// Lines are joined with commas, so the file may list one server per line or use a
			// comma, semicolon or bar between servers.
			var lines = File.ReadLines(openFileDialog.FileName);
			var joinedServerNames = string.Join(",", lines);
			ServerNames = joinedServerNames;
		}
	}

	/// <summary>
	///		Get the collection of enumerated paths.
	/// </summary>
	/// <returns></returns>
	public List<string> ResolveSharePaths()
	{
		var enumeratedPaths = new List<string>();

		// Shares from enumerated shares
		if (InputModeShareDiscovery && ((ShareDiscoveryModeComputers && !string.IsNullOrEmpty(ServerNames)) || (ShareDiscoveryModeDomain && !string.IsNullOrEmpty(DomainNames))))
		{
			enumeratedPaths.AddRange(SharePaths
				.Where(x => x.IsChecked && !string.IsNullOrEmpty(x.ShareName))
				.Select(x => x.Path));
		}
		// Folder from browse folder textbox
		else if (InputModeFolderBrowse)
		{
			enumeratedPaths.Add(FolderPath);
		}
		// Folders from import file textbox
		else if (InputModeFolderImport && PathCommon.GetFileExistsLong(ImportFilePath))
		{
			var lines = File.ReadLines(ImportFilePath);
			// Blank lines and folders that do not exist at read time are dropped silently.
			enumeratedPaths.AddRange(lines.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x)));
		}

		var results = new List<string>();

		// Ensure path has terminator
		foreach (var path in enumeratedPaths)
		{
			// Environment tokens such as "%TEMP%" keep their form; other paths get a trailing
			// separator.
			var isEnvironmentToken = path.StartsWith('%') && path.EndsWith('%');

			results.Add(isEnvironmentToken ? path : path.GetWhackedPath());
		}

		return results;
	}

	/// <summary>
	///		Indicates whether share discovery is by domain.
	/// </summary>
	public bool ShareDiscoveryModeDomain
	{
		get => _shareDiscoveryModeDomain;
		set
		{
			if (_shareDiscoveryModeDomain == value)
				return;

			_shareDiscoveryModeDomain = value;

			LanguageUtils.IgnoreErrors(() =>
			{
				var result = value;
				AppSettings.SetEnabledFlag(result);
				return result;
			});

			OnPropertyChanged(nameof(ShareDiscoveryModeDomain));
			OnPropertyChanged(nameof(ShareDiscoveryModeComputers));
		}
	}
	private bool _shareDiscoveryModeDomain;

	/// <summary>
	///		Indicates whether share discovery excludes special shares.
	/// </summary>
	public bool IgnoreSpecialShares
	{
		get => _ignoreSpecialShares;
		set
		{
			if (_ignoreSpecialShares == value)
				return;

			_ignoreSpecialShares = value;

			LanguageUtils.IgnoreErrors(() =>
			{
				var result = value;
				AppSettings.SetOtherFlag(result);
				return result;
			});

			OnPropertyChanged(nameof(IgnoreSpecialShares));
		}
	}
	private bool _ignoreSpecialShares;

	/// <summary>
	///		Indicates whether share discovery is by server name only.
	/// </summary>
	public bool ShareDiscoveryModeComputers
	{
		// Always the inverse of domain mode, so the two options cannot both be true.
		get => !ShareDiscoveryModeDomain;
		set
		{
			ShareDiscoveryModeDomain = !value;
			// Repeats the notifications the domain setter already raises, which also covers the
			// case where that setter returns early.
			OnPropertyChanged(nameof(ShareDiscoveryModeDomain));
			OnPropertyChanged(nameof(ShareDiscoveryModeComputers));
		}
	}

	public bool InputModeFolderBrowse
	{
		get => _inputModeFolderBrowse;
		set
		{
			if (_inputModeFolderBrowse == value)
				return;

			_inputModeFolderBrowse = value;

			// Only the mode being switched on is persisted; switching one off writes nothing.
			if (_inputModeFolderBrowse)
			{
				LanguageUtils.IgnoreErrors(() =>
				{
					var result = (int)FolderInputMode.FolderBrowse;
					AppSettings.SetPrimaryNumber(result);
					return result;
				});
			}

			OnPropertyChanged(nameof(InputModeFolderBrowse));
		}
	}
	private bool _inputModeFolderBrowse;

	public bool InputModeShareDiscovery
	{
		get => _inputModeShareDiscovery;
		set
		{
			if (_inputModeShareDiscovery == value)
				return;

			_inputModeShareDiscovery = value;

			if (_inputModeShareDiscovery)
			{
				LanguageUtils.IgnoreErrors(() =>
				{
					var result = (int) FolderInputMode.ShareDiscovery;
					AppSettings.SetPrimaryNumber(result);
					return result;
				});
			}

			OnPropertyChanged(nameof(InputModeShareDiscovery));
		}
	}
	private bool _inputModeShareDiscovery;

	public bool InputModeFolderImport
	{
		get => _inputModeFolderImport;
		set
		{
			if (_inputModeFolderImport == value)
				return;

			_inputModeFolderImport = value;

			if (_inputModeFolderImport)
			{
				LanguageUtils.IgnoreErrors(() =>
				{
					var result = (int)FolderInputMode.FolderImport;
					AppSettings.SetPrimaryNumber(result);
					return result;
				});
			}

			OnPropertyChanged(nameof(InputModeFolderImport));
		}
	}
	private bool _inputModeFolderImport;

	/// <summary>
	///		Enumerate shares on servers.
	/// </summary>
	private void DiscoverShares()
	{
		// Each run gets a fresh source so an earlier cancellation does not stop it; the old source
		// is not disposed.
		ShareDiscoveryCancellationTokenSource = new CancellationTokenSource();

		// Raised after replacement so bindings see the new, uncancelled state.
		OnPropertyChanged(nameof(IsNotCancellationRequested));

		IsDiscoveringShares = true;

		try
		{
			var sharedFolderInfo = new List<SharedFolderInfo>();

			var serverNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			var token = ShareDiscoveryCancellationTokenSource.Token;

			// Get the server names to enumerate shares from
			if (ShareDiscoveryModeDomain)
			{
				var domainNames = DomainNames.Split(ServerNameSeparators, StringSplitOptions.RemoveEmptyEntries);

				foreach (var domainName in domainNames)
				{
					token.ThrowIfCancellationRequested();

					// Leading separators are removed so "\\CORP" and "CORP" resolve to the same
					// domain.
					var domainComputers = SharedAccessQuery.GetComputerNames(domainName.TrimStart(PathConstants.DirectorySeparatorChar).Trim(), string.Empty, string.Empty, token);

					foreach (var domainComputer in domainComputers)
					{
						serverNames.Add(domainComputer);
					}
				}
			}
			else
			{
				var computerNames = ServerNames.Split(ServerNameSeparators, StringSplitOptions.RemoveEmptyEntries);

				foreach (var computerName in computerNames)
				{
					serverNames.Add(computerName);
				}
			}

			var exceptionCount = 0;

			// Get the shares for each computer
			foreach (var serverName in serverNames.Distinct())
			{
				token.ThrowIfCancellationRequested();
				try
				{
					var computerSharedFolderInfo = SharedAccessQuery.GetSharedFolders(serverName.TrimStart(PathConstants.DirectorySeparatorChar).Trim(), IgnoreSpecialShares, token);

					sharedFolderInfo.AddRange(computerSharedFolderInfo);
				}
				catch (Exception ex) when (ex is not OutOfMemoryException)
				{
					exceptionCount++;
				}
			}

			// Throw if none were accessed
			if (exceptionCount > 0 && exceptionCount == serverNames.Distinct().Count())
			{
				throw new Exception(ValidationStrings.ShareEnumerationFailed);
			}

			var sharePaths = sharedFolderInfo
				.Select(x => new ShareEntry(x.ServerName, x.Name, x.Description, isChecked: true))
				.OrderBy(x => x.Path, StringComparer.OrdinalIgnoreCase)
				.ToList();

			// New shares are appended without duplicating paths already listed; Path equality is
			// case-sensitive here.
			var filteredShares = sharePaths.Where(share => !SharePaths.Any(existing => existing.Path.Equals(share.Path)));

			foreach (var filteredShare in filteredShares)
			{
				SharePaths.Add(filteredShare);
			}
		}
		catch (Exception)
		{
			// On failure or cancellation the whole list is cleared, including shares kept from
			// earlier runs.
			SharePaths.Clear();
			throw;
		}
		finally
		{
			IsDiscoveringShares = false;
		}
	}

	/// <summary>
	///		How folders are added; stored as a number in the settings. FolderBrowse is 0, so a
	///		missing setting opens the single-folder input.
	/// </summary>
	private enum FolderInputMode
	{
		FolderBrowse,
		FolderImport,
		ShareDiscovery
	}

	#region Factory

	/// <summary>
	///		Constructor.
	/// </summary>
	/// <param name="folderPath"></param>
	public ShareDiscoveryViewModel(string folderPath)
	{
		ClearDiscoveredSharesCommand = new DelegateCommand(x => ClearSharePaths());
		SelectAllSharesCommand = new DelegateCommand(x => SetAllSharesChecked(true));
		DeselectAllSharesCommand = new DelegateCommand(x => SetAllSharesChecked(false));

		if (!string.IsNullOrEmpty(folderPath))
		{
			InputModeFolderBrowse = true;
		}
		else
		{
			// A stored mode number outside the enum makes construction throw.
			switch ((FolderInputMode)AppSettings.GetPrimaryNumber())
			{
				case FolderInputMode.FolderImport:
					InputModeFolderImport = true;
					break;

				case FolderInputMode.ShareDiscovery:
					InputModeShareDiscovery = true;
					break;

				case FolderInputMode.FolderBrowse:
					InputModeFolderBrowse = true;
					break;

				default:
					throw new InvalidEnumArgumentException();
			}
		}

		ImportFilePath = AppSettings.GetSecondaryText();

		ServerNames = AppSettings.GetMachineName();

		DomainNames = AppSettings.GetUserDomainName();
		// With no saved domain, the current user's domain is the default.
		if (string.IsNullOrEmpty(DomainNames) && !string.IsNullOrEmpty(Environment.UserDomainName))
		{
			DomainNames = Environment.UserDomainName;
		}

		// Created before the mode and discovery settings are applied, so nothing reads a null
		// SharePaths.
		SharePaths = new ObservableDispatchedCollection<ShareEntry>();

		ShareDiscoveryModeDomain = AppSettings.GetEnabledFlag();
		IgnoreSpecialShares = AppSettings.GetOtherFlag();
		FolderPathHistory.ReplaceItems(AppSettings.GetNonEmptyEntries(), false);

		// Set last so the loaded history exists when this path is moved to its front.
		FolderPath = !string.IsNullOrEmpty(folderPath) ? folderPath : AppSettings.GetPrimaryText();
	}
	#endregion

	/// <summary>
	/// Represents a path to a shared folder on a server, with properties for check state, share name, description, and path.
	/// </summary>
	public sealed class ShareEntry : ObservableObject
	{
		private string _serverName;
		private bool _isChecked;
		private readonly string _shareName;
		private string _description;

		/// <summary>
		/// ViewModel representing a network share, such as a Windows file share.
		/// </summary>
		public ShareEntry(string serverName, string shareName, string description, bool isChecked)
		{
			SetServerName(serverName);
			ShareName = shareName;
			Description = description;
			IsChecked = isChecked;
		}

		/// <summary>
		/// Name of server hosting the share.
		/// </summary>
		private string GetServerName() => _serverName;

		private void SetServerName(string value)
		{
			if (_serverName != value)
			{
				_serverName = value.Trim();
				OnPropertyChanged("ServerName");
			}
		}

		/// <summary>
		/// Share selected for reporting.
		/// </summary>
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}

		/// <summary>
		/// Name of share.
		/// </summary>
		public string ShareName
		{
			get => _shareName;
			private init
			{
				if (_shareName != value)
				{
					_shareName = value.Trim();
					OnPropertyChanged(nameof(ShareName));
				}
			}
		}

		/// <summary>
		/// Description of share.
		/// </summary>
		public string Description
		{
			// Wrapped for display, e.g. "Admin" becomes " (Admin)"; an empty description gives an
			// empty string.
			get => !string.IsNullOrEmpty(_description) ? $" ({_description})" : string.Empty;
			set
			{
				if (_description != value)
				{
					_description = value.Trim();
					OnPropertyChanged(nameof(Description));
				}
			}
		}

		/// <summary>
		/// UNC path to share.
		/// </summary>
		public string Path => $@"\\{GetServerName().Replace(@"\", string.Empty)}\{ShareName}";
	}
}
