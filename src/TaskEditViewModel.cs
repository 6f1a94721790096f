/*
 * Backs a dialog that edits a scheduled task, where the task runs the application's own executable
 * with command-line switches. The constructor fills defaults, then PopulateFromTask parses the
 * arguments of the task's first exec action with CommandLineParser and reads its first trigger
 * back into bindable properties. The UI edits those properties, and the checkbox-style bool
 * properties fold single days, weeks and months into flag enums. Save trims the name, runs
 * Validate, then replaces all triggers and actions on the shared TaskDefinition with one trigger
 * and one action whose arguments come from BuildActionArguments. Results go out through
 * WeakReferenceMessenger: an exception or an error string on failure, a TaggedValue on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;
using Action = Microsoft.Win32.TaskScheduler.Action;
using ExportFileFormat = Views.ReportExporter.ExportFileFormat;
using Trigger = Microsoft.Win32.TaskScheduler.Trigger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;

public sealed partial class TaskEditViewModel : ViewModelBase
{
    /// <summary>
    /// The caller's task definition. It is read during construction and overwritten in place by
    /// Save, so the caller sees the edits through its own reference.
    /// </summary>
    private readonly TaskDefinition _taskDefinition;
    /// <summary>
    /// The name the task had before editing. When null, Validate always asks the scheduler whether
    /// a task with the entered name already exists.
    /// </summary>
    private readonly string? _originalTaskName;
    private bool _optionPurgeFiles;
    private int _optionPurgeFilesOlderThan;
    private bool _loadExportConfig;
    private string _exportConfigPath = string.Empty;
    private string _taskName;
    private string _projectPath;
    private bool _exportAsHtml;
    private bool _exportAsXml;
    private bool _exportAsCsv;
    private bool _exportAsExcel;
    private bool _exportAsPdf;
    private bool _exportAsJson;
    private string _exportHtmlPath;
    private string _exportXmlPath;
    private string _exportCsvPath;
    private string _exportExcelPath;
    private string _exportPdfPath;
    private string _exportJsonPath;
    private bool _optionAppendDateTime;
    private bool _optionSendEmail;
    private bool _optionAttachmentCompression;
    private bool _optionSetEmailSubject;
    private string _optionEmailSubject;
    private bool _optionSaveErrLog;
    private string _optionSaveErrLogPath = string.Empty;
    private bool _optionSaveErrLogOccurrences;
    /// <summary>
    /// Selects which trigger kind Save builds. The schedule fields below are kept for every kind at
    /// once, and Save reads only the ones the chosen kind needs.
    /// </summary>
    private TaskTriggerType _triggerType;
    private DateTime _startDateTime;
    private short _dailyInterval;
    private short _weeklyInterval;
    private DaysOfTheWeek _weeklyDays;
    private int _dayOfMonth;
    private DaysOfTheWeek _monthlyDays;
    private WhichWeek _weeksOfMonth;
    private MonthsOfTheYear _monthsOfYear;

    /// <summary>
    /// Defaults are assigned first and PopulateFromTask runs last, so values found in the existing
    /// task override them. A definition with no usable exec action keeps every default.
    /// </summary>
    public TaskEditViewModel(TaskDefinition taskDefinition, string taskName, string? originalTaskName)
    {
        _taskDefinition = taskDefinition;
        _originalTaskName = originalTaskName;
        TaskName = taskName;
        ProjectPath = string.Empty;
        ExportHtmlPath = string.Empty;
        ExportXmlPath = string.Empty;
        ExportCsvPath = string.Empty;
        ExportExcelPath = string.Empty;
        ExportPdfPath = string.Empty;
        ExportJsonPath = string.Empty;
        OptionEmailRecipients = string.Empty;

        // Defaults for new scheduled tasks
        TriggerType = TaskTriggerType.Time;
        // The trigger-specific fields get defaults even though only one kind is saved. Switching
        // kind in the UI then shows filled-in values, for example weekly on all days every 1 week,
        // instead of zero intervals and empty flag masks.
        StartDateTime = DateTime.Now.AddMinutes(15);
        DailyInterval = 1;
        WeeklyInterval = 1;
        DayOfMonth = 1;
        WeeklyDays = DaysOfTheWeek.AllDays;
        WeeksOfMonth = WhichWeek.FirstWeek;
        MonthsOfYear = MonthsOfTheYear.AllMonths;
        MonthlyDays = DaysOfTheWeek.Sunday;
        OptionAttachmentCompression = true;

        OptionSetEmailSubject = false;
        OptionEmailSubject = string.Empty;

        OptionPurgeFiles = false;
        OptionPurgeFilesOlderThan = 30;

        // Only the project browse is wrapped here. The other browse methods wrap their own bodies
        // in ExecActionAndReportExceptions. Help and Save are not wrapped, and Save reports its
        // failures through the messenger itself.
        BrowseProjectPathCommand = new RelayCommand(() => ExecActionAndReportExceptions(BrowseProjectPath));
        BrowseExportHtmlCommand = new RelayCommand(BrowseExportHtml);
        BrowseExportXmlCommand = new RelayCommand(BrowseExportXml);
        BrowseExportCsvCommand = new RelayCommand(BrowseExportCsv);
        BrowseExportExcelCommand = new RelayCommand(BrowseExportExcel);
        BrowseExportPdfCommand = new RelayCommand(BrowseExportPdf);
        BrowseExportJsonCommand = new RelayCommand(BrowseExportJson);
        BrowseErrLogPathCommand = new RelayCommand(BrowseErrLogPath);
        BrowseExportConfigCommand = new RelayCommand(BrowseExportConfig);
        HelpCommand = new RelayCommand(Help);
        SaveCommand = new RelayCommand(Save);

        // Must come after the defaults above, because it only overwrites the values the task
        // actually carries.
        PopulateFromTask();
    }

    /// <summary>
    /// Besides its own binding, this is cleared whenever OptionAppendDateTime is turned off.
    /// </summary>
    public bool OptionPurgeFiles
    {
        get => _optionPurgeFiles;
        set
        {
            _optionPurgeFiles = value;
            OnPropertyChanged("OptionPurgeFiles");
        }
    }
    public int OptionPurgeFilesOlderThan
    {
        get => _optionPurgeFilesOlderThan;
        set
        {
            _optionPurgeFilesOlderThan = value;
            OnPropertyChanged("OptionPurgeFilesOlderThan");
        }
    }
    public bool LoadExportConfig
    {
        get => _loadExportConfig;
        set
        {
            _loadExportConfig = value;
            OnPropertyChanged("LoadExportConfig");
        }
    }

    /// <summary>
    /// When LoadExportConfig is on, Validate opens this path as XML and checks it, so a missing or
    /// malformed file stops the save.
    /// </summary>
    public string ExportConfigPath
{
        get => _exportConfigPath;
        set
        {
            _exportConfigPath = value;
            OnPropertyChanged("ExportConfigPath");
        }
    }

    public string TaskName
    {
        get => _taskName;
        set
        {
            _taskName = value;
            OnPropertyChanged("TaskName");
        }
    }
    public string ProjectPath
    {
        get => _projectPath;
        set
        {
            _projectPath = value;
            OnPropertyChanged("ProjectPath");
        }
    }
    /// <summary>
    /// Each export format has a tick flag and a path. A format counts, both in validation and on
    /// the command line, only when the flag is on and the path is non-empty.
    /// </summary>
    public bool ExportAsHtml
    {
        get => _exportAsHtml;
        set
        {
            _exportAsHtml = value;
            OnPropertyChanged("ExportAsHtml");
        }
    }
    public bool ExportAsXml
    {
        get => _exportAsXml;
        set
        {
            _exportAsXml = value;
            OnPropertyChanged("ExportAsXml");
        }
    }
    public bool ExportAsCsv
    {
        get => _exportAsCsv;
        set
        {
            _exportAsCsv = value;
            OnPropertyChanged("ExportAsCsv");
        }
    }
    public bool ExportAsExcel
    {
        get => _exportAsExcel;
        set
        {
            _exportAsExcel = value;
            OnPropertyChanged("ExportAsExcel");
        }
    }
    public bool ExportAsPdf
    {
        get => _exportAsPdf;
        set
        {
            _exportAsPdf = value;
            OnPropertyChanged("ExportAsPdf");
        }
    }
    public bool ExportAsJson
    {
        get => _exportAsJson;
        set
        {
            _exportAsJson = value;
            OnPropertyChanged("ExportAsJson");
        }
    }
    public string ExportHtmlPath
    {
        get => _exportHtmlPath;
        set
        {
            _exportHtmlPath = value;
            OnPropertyChanged("ExportHtmlPath");
        }
    }
    public string ExportXmlPath
    {
        get => _exportXmlPath;
        set
        {
            _exportXmlPath = value;
            OnPropertyChanged("ExportXmlPath");
        }
    }
    public string ExportCsvPath
    {
        get => _exportCsvPath;
        set
        {
            _exportCsvPath = value;
            OnPropertyChanged("ExportCsvPath");
        }
    }
    public string ExportExcelPath
    {
        get => _exportExcelPath;
        set
        {
            _exportExcelPath = value;
            OnPropertyChanged("ExportExcelPath");
        }
    }
    public string ExportPdfPath
    {
        get => _exportPdfPath;
        set
        {
            _exportPdfPath = value;
            OnPropertyChanged("ExportPdfPath");
        }
    }
    public string ExportJsonPath
    {
        get => _exportJsonPath;
        set
        {
            _exportJsonPath = value;
            OnPropertyChanged("ExportJsonPath");
        }
    }

    public RelayCommand BrowseProjectPathCommand { get; set; }
    public RelayCommand BrowseExportHtmlCommand { get; set; }
    public RelayCommand BrowseExportXmlCommand { get; set; }
    public RelayCommand BrowseExportCsvCommand { get; set; }
    public RelayCommand BrowseExportExcelCommand { get; set; }
    public RelayCommand BrowseExportPdfCommand { get; set; }
    public RelayCommand BrowseExportJsonCommand { get; set; }
    public RelayCommand BrowseErrLogPathCommand { get; set; }
    public RelayCommand BrowseExportConfigCommand { get; set; }
    public RelayCommand HelpCommand { get; set; }
    public RelayCommand SaveCommand { get; set; }
    public bool OptionAppendDateTime
    {
        get => _optionAppendDateTime;
        set
        {
            _optionAppendDateTime = value;
            OnPropertyChanged("OptionAppendDateTime");
            // Purging is written to the command line only together with the append switch, so
            // turning append off also drops the purge choice. For this reason
            // PopulateSchedulingOptionsFromTask assigns this property before the purge option; the
            // reverse order would let this reset wipe a loaded purge setting.
            if (!value)
            {
                OptionPurgeFiles = false;
            }
        }
    }

    /// <summary>
    /// A plain auto-property that raises no change notification. Its value is emitted only when
    /// OptionSendEmail is also on.
    /// </summary>
    public string? OptionEmailRecipients { get; set; }

    public bool OptionSendEmail
    {
        get => _optionSendEmail;
        set
        {
            _optionSendEmail = value;
            OnPropertyChanged("OptionSendEmail");
        }
    }
    public bool OptionAttachmentCompression
    {
        get => _optionAttachmentCompression;
        set
        {
            _optionAttachmentCompression = value;
            OnPropertyChanged("OptionAttachmentCompression");
        }
    }

    public bool OptionSetEmailSubject
    {
        get => _optionSetEmailSubject;
        set
        {
            _optionSetEmailSubject = value;
            OnPropertyChanged("OptionSetEmailSubject");
        }
    }

    public string OptionEmailSubject
    {
        get => _optionEmailSubject;
        set
        {
            _optionEmailSubject = value;
            OnPropertyChanged("OptionEmailSubject");
        }
    }

    public bool OptionSaveErrLog
    {
        get => _optionSaveErrLog;
        set
        {
            _optionSaveErrLog = value;
            OnPropertyChanged("OptionSaveErrLog");
        }
    }
    public string OptionSaveErrLogPath
    {
        get => _optionSaveErrLogPath;
        set
        {
            _optionSaveErrLogPath = value;
            OnPropertyChanged("OptionSaveErrLogPath");
        }
    }
    public bool OptionSaveErrLogOccurrences
    {
        get => _optionSaveErrLogOccurrences;
        set
        {
            _optionSaveErrLogOccurrences = value;
            OnPropertyChanged("OptionSaveErrLogOccurrences");
        }
    }

    public TaskTriggerType TriggerType
    {
        get => _triggerType;
        set
        {
            _triggerType = value;
            OnPropertyChanged("TriggerType");
            // The three panel visibilities are computed from TriggerType, so they are re-raised
            // here for their bindings to refresh. IsMonthlyView is also derived from it but is not
            // raised.
            OnPropertyChanged("DailyPanelVisibility");
            OnPropertyChanged("WeeklyPanelVisibility");
            OnPropertyChanged("MonthlyPanelVisibility");
        }
    }
    /// <summary>
    /// These schedule properties store their values without raising PropertyChanged.
    /// PopulateSchedulingTriggerFromTask and the constructor set them, and Save reads them to build
    /// the trigger.
    /// </summary>
    public DateTime StartDateTime
    {
        get => _startDateTime;
        set => _startDateTime = value;
    }
    public short DailyInterval
    {
        get => _dailyInterval;
        set => _dailyInterval = value;
    }
    public short WeeklyInterval
    {
        get => _weeklyInterval;
        set => _weeklyInterval = value;
    }
    public DaysOfTheWeek WeeklyDays
    {
        get => _weeklyDays;
        set => _weeklyDays = value;
    }
    public int DayOfMonth
    {
        get => _dayOfMonth;
        set => _dayOfMonth = value;
    }
    public DaysOfTheWeek MonthlyDays
    {
        get => _monthlyDays;
        set => _monthlyDays = value;
    }
    public WhichWeek WeeksOfMonth
    {
        get => _weeksOfMonth;
        set => _weeksOfMonth = value;
    }
    public MonthsOfTheYear MonthsOfYear
    {
        get => _monthsOfYear;
        set => _monthsOfYear = value;
    }
    /// <summary>
    /// Builds a fresh list on every read, with one item per single month. Each item holds this view
    /// model and is checked when all of that month's bits are in MonthsOfYear. For example, a mask
    /// of January|March gives January and March checked and the rest unchecked.
    /// </summary>
    public List<MonthlyTriggerItem> MonthOfYearList => Enum.GetValues<MonthsOfTheYear>()
        .Where(v => v != MonthsOfTheYear.AllMonths) // exclude convenience value that represents the union of all months, as it duplicates individual months
        .Select(v => new MonthlyTriggerItem(this) { IsChecked = (MonthsOfYear & v) == v, MonthOfYear = v })
        .ToList();

    #region Populate Schedule Fields From Trigger
    /// <summary>
    /// Loads the existing task only when its first action is an exec action with both a non-empty
    /// path and non-empty arguments. Otherwise neither options nor trigger are read and every
    /// default stays. The executable path is quoted and put in front of the arguments so the parser
    /// receives a whole command line.
    /// </summary>
    private void PopulateFromTask()
    {
        if (_taskDefinition.Actions.Count > 0 && _taskDefinition.Actions.FirstOrDefault() is ExecAction execAction)
        {
            if (!string.IsNullOrEmpty(execAction.Path) && !string.IsNullOrEmpty(execAction.Arguments))
            {
                CommandLineParser taskArgs = new("\"" + execAction.Path + "\" " + execAction.Arguments);
                // Project Path parameter
                if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.ProjStart, out var projPath) && projPath is not null)
                {
                    ProjectPath = projPath;
                }
                PopulateSchedulingOptionsFromTask(taskArgs);
                // The trigger is read only inside this branch, so a task without arguments keeps
                // the default schedule even when it has a trigger.
                PopulateSchedulingTriggerFromTask();
            }
        }
    }

    /// <summary>
    /// Most options turn on only when their switch is present with a non-null value, and absent
    /// switches leave the constructor defaults. OptionAppendDateTime and
    /// OptionSaveErrLogOccurrences are always assigned from the parser, so they become whatever
    /// HasFlagOne and HasFlagFive return.
    /// </summary>
    private void PopulateSchedulingOptionsFromTask(CommandLineParser taskArgs)
    {
        // Append Date/Time parameter
        OptionAppendDateTime = taskArgs.HasFlagOne();
        // Compress Email Attachment(s) parameter
        if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.CompressAttachment, out var compressAttach) && compressAttach is not null)
        {
            // Compression stays on unless the switch's value equals the no-string, compared
            // ignoring case. Any other value, or no switch at all, keeps the default of true.
            if (compressAttach.Equals(GlobalStrings.Common.NoString, StringComparison.OrdinalIgnoreCase))
            {
                OptionAttachmentCompression = false;
            }
        }
        // Email Report parameter
        if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.Email, out var emailTo) && emailTo is not null)
        {
            OptionSendEmail = true;
            OptionEmailRecipients = emailTo;
        }
        // Set Email Subject parameter
        if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.EmailSubject, out var emailSubject) && emailSubject is not null)
        {
            OptionSetEmailSubject = true;
            OptionEmailSubject = emailSubject;
        }
        // Save Error Log parameter
        if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.SaveErrors, out var saveErrLog) && saveErrLog is not null)
        {
            OptionSaveErrLog = true;
            OptionSaveErrLogPath = saveErrLog;
        }
        OptionSaveErrLogOccurrences = taskArgs.HasFlagFive();
        // Export Config parameter
        if (taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.ExportConfig, out var exportConfig) && exportConfig is not null)
        {
            LoadExportConfig = true;
            ExportConfigPath = exportConfig;
        }
        // Purge Files parameter
        int? purgeFilesOlderThan = taskArgs.GetLimit();
        // The purge age is taken only when GetLimit returns a value. The purge flag then reuses
        // the HasFlagOne result also used for OptionAppendDateTime, and it has to be set after
        // that property, since clearing append resets purging.
        if (purgeFilesOlderThan.HasValue)
        {
            OptionPurgeFiles = taskArgs.HasFlagOne();
            OptionPurgeFilesOlderThan = purgeFilesOlderThan.Value;
        }
        PopulateExportOptionsFromTask(taskArgs);
    }

    /// <summary>
    /// The export switch holds every output path joined by the separator, the same form
    /// BuildActionArguments writes. Each path's extension decides which format it fills.
    /// </summary>
    private void PopulateExportOptionsFromTask(CommandLineParser taskArgs)
    {
         // Export Path parameter
        if (!taskArgs.TryGetOption(GlobalStrings.CommandLineSwitches.ExportFile, out var exportFilePathValue) || exportFilePathValue is null) return;
        // Empty entries are dropped, so a doubled or trailing separator yields no blank path. When
        // two paths share a format the later one wins: a.csv followed by b.csv leaves
        // ExportCsvPath as b.csv.
        string[] exportFilePaths = exportFilePathValue.Split([GlobalStrings.Common.ExportPathsSeparator], StringSplitOptions.RemoveEmptyEntries);
        foreach (string exportFilePath in exportFilePaths)
        {
            // Parse output type switches
            switch (Views.ReportExporter.ParseFormat(Path.GetExtension(exportFilePath)))
            {
                // A path whose extension maps to no known format is skipped without error.
                case ExportFileFormat.Unknown:
                    break;
                case ExportFileFormat.Html:
                    ExportAsHtml = true;
                    ExportHtmlPath = exportFilePath;
                    break;
                case ExportFileFormat.Xml:
                    ExportAsXml = true;
                    ExportXmlPath = exportFilePath;
                    break;
                case ExportFileFormat.Csv:
                    ExportAsCsv = true;
                    ExportCsvPath = exportFilePath;
                    break;
                case ExportFileFormat.Excel:
                    ExportAsExcel = true;
                    ExportExcelPath = exportFilePath;
                    break;
                case ExportFileFormat.Pdf:
                    ExportAsPdf = true;
                    ExportPdfPath = exportFilePath;
                    break;
                case ExportFileFormat.Json:
                    ExportAsJson = true;
                    ExportJsonPath = exportFilePath;
                    break;
                // Reached only for a format value not listed in the cases above.
                default:
                    throw new InvalidEnumArgumentException();
            }
        }
    }
    /// <summary>
    /// Reads the schedule back from the task's first trigger; a task without one, or with a kind
    /// of trigger the editor does not offer, keeps the defaults.
    /// </summary>
    private void PopulateSchedulingTriggerFromTask()
    {
        // Only the first trigger is read. Save replaces the whole collection with a single
        // trigger, so any further triggers do not survive a save.
        Trigger? trigger = _taskDefinition.Triggers.FirstOrDefault();
        switch (trigger)
        {
            case TimeTrigger:
                TriggerType = TaskTriggerType.Time;
                break;
            case DailyTrigger daily:
                TriggerType = TaskTriggerType.Daily;
                DailyInterval = daily.DaysInterval;
                break;
            case WeeklyTrigger weekly:
                TriggerType = TaskTriggerType.Weekly;
                WeeklyDays = weekly.DaysOfWeek;
                WeeklyInterval = weekly.WeeksInterval;
                break;
            case MonthlyTrigger monthly:
                TriggerType = TaskTriggerType.Monthly;
                // Only the first configured day of the month is kept, and an empty day list falls
                // back to day 1. A trigger on days 5 and 20 loads as 5 and saves back as 5 alone.
                DayOfMonth = monthly.DaysOfMonth.FirstOrDefault(1);
                MonthsOfYear = monthly.MonthsOfYear;
                break;
            case MonthlyDOWTrigger monthlyDow:
                TriggerType = TaskTriggerType.MonthlyDOW;
                MonthlyDays = monthlyDow.DaysOfWeek;
                WeeksOfMonth = monthlyDow.WeeksOfMonth;
                MonthsOfYear = monthlyDow.MonthsOfYear;
                break;
            default:
                // A null trigger also lands here. Returning, rather than breaking, skips the
                // StartBoundary copy below, so the start time keeps its default as well.
                return;
        }
        // Reached only through a matched case, so trigger is non-null here.
        StartDateTime = trigger.StartBoundary;
    }
    #endregion Populate Schedule Fields From Trigger

    #region User UI Selection Functions
    private void BrowseErrLogPath()
    {
        // The Core method does the dialog work, and this wrapper runs it through
        // ExecActionAndReportExceptions.
        ExecActionAndReportExceptions(BrowseErrLogPathCore);
    }

    private void BrowseExportConfig()
    {
        ExecActionAndReportExceptions(BrowseExportConfigCore);
    }

    private void BrowseExportConfigCore()
    {
        var openFileDialog = new OpenFileDialog
        {
            DefaultExt = $".{GlobalStrings.ConfigFileDefaultExtension}",
            Filter = GlobalStrings.XmlFileFilter,
        };
        var result = openFileDialog.ShowDialog();
        // Only a confirmed dialog with a non-empty file name changes ExportConfigPath. Cancelling
        // leaves the previous value.
        if (result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
        {
            ExportConfigPath = openFileDialog.FileName;
        }
    }

    private void BrowseErrLogPathCore()
    {
        // Uses a save dialog, unlike the config browse, so a file that does not exist yet can be
        // picked as the error log target.
        var saveFileDialog = new SaveFileDialog
        {
            Filter = GlobalStrings.CsvFileFilter
        };
        var result = saveFileDialog.ShowDialog();
        if (result == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
        {
            OptionSaveErrLogPath = saveFileDialog.FileName;
        }
    }

    /// <summary>
    /// Wrapped in the constructor rather than here. Like the other browse methods, the path changes
    /// only on a confirmed, non-empty choice.
    /// </summary>
    private void BrowseProjectPath()
    {
        var openFileDialog = new OpenFileDialog
        {
            Filter = GlobalStrings.ProjectFileFilter,
        };
        var result = openFileDialog.ShowDialog();
        if (result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
        {
            ProjectPath = openFileDialog.FileName;
        }
    }

    private void BrowseExportHtml()
    {
        // Browse returns null on cancel, and the null-coalescing then keeps the current path. The
        // setter still raises PropertyChanged with that unchanged value.
        ExecActionAndReportExceptions(() => { ExportHtmlPath = Browse(GlobalStrings.HtmlFileFilter) ?? ExportHtmlPath; });
    }

    private void BrowseExportXml()
    {
        ExecActionAndReportExceptions(() => { ExportXmlPath = Browse(GlobalStrings.XmlFileFilter) ?? ExportXmlPath; });
    }

    private void BrowseExportCsv()
    {
        ExecActionAndReportExceptions(() => { ExportCsvPath = Browse(GlobalStrings.CsvFileFilter) ?? ExportCsvPath; });
    }

    private void BrowseExportExcel()
    {
        ExecActionAndReportExceptions(() => { ExportExcelPath = Browse(GlobalStrings.ExcelFileFilter) ?? ExportExcelPath; });
    }

    private void BrowseExportPdf()
    {
        ExecActionAndReportExceptions(() => { ExportPdfPath = Browse(GlobalStrings.PdfFileFilter) ?? ExportPdfPath; });
    }

    private void BrowseExportJson()
    {
        ExecActionAndReportExceptions(() => { ExportJsonPath = Browse(GlobalStrings.JsonFileFilter) ?? ExportJsonPath; });
    }

    /// <summary>
    /// Shared by the six export browse commands. It opens a save dialog pre-filled with the default
    /// report file name and the given filter. It returns the chosen path, or null when the dialog
    /// is cancelled or gives an empty name.
    /// </summary>
    static string? Browse(string filter)
    {
        var saveFileDialog = new SaveFileDialog
        {
            FileName = ScheduledTaskEditStrings.DefaultReportFileName,
            Filter = filter
        };
        var result = saveFileDialog.ShowDialog();
        if (result == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
        {
            return saveFileDialog.FileName;
        }
        return null;
    }

    static void Help()
    {
        HelpLauncher.OpenHelpLink(GlobalStrings.HelpTwigUrl_ScheduledTask);
    }
    #endregion User UI Selection Functions

    #region Validate Task Properties
    /// <summary>
    /// Throws on the first broken rule, so the user sees one message at a time, in this order:
    /// name, project, intervals, export, purge, email, error log, export config. Save catches any
    /// exception from here, including I/O or XML errors raised while reading the config file, and
    /// sends it through the messenger.
    /// </summary>
    private void Validate()
    {
        if (string.IsNullOrWhiteSpace(TaskName))
        {
            throw new Exception(ValidationStrings.TaskNameBlank);
        }
        // The name is checked against the characters invalid in file names, so a name containing a
        // slash, for example, is rejected.
        if (TaskName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new Exception(ValidationStrings.TaskNameInvalidChars);
        }
        // A rename that changes only letter case, such as Report to REPORT, skips the lookup
        // because the comparison ignores case. A new task, with no original name, is always looked
        // up.
        if (_originalTaskName is null || !TaskName.Equals(_originalTaskName, StringComparison.OrdinalIgnoreCase))
        {
            // Task name has changed. Make sure a task doesn't already exist with the new name.
            using TaskService ts = new();
            var existingTask = ts.GetTask(TaskName);
            if (existingTask is not null)
            {
                throw new Exception(string.Format(ValidationStrings.TaskNameExists, TaskName));
            }
        }

        if (string.IsNullOrWhiteSpace(ProjectPath))
        {
            throw new Exception(ValidationStrings.ProjectPathBlank);
        }

        // Both intervals are range-checked whatever the trigger kind, so an out-of-range weekly
        // value blocks saving a daily task too.
        if (DailyInterval < 1 || DailyInterval > 999)
        {
            throw new Exception(ValidationStrings.DailyIntervalRange);
        }
        if (WeeklyInterval < 1 || WeeklyInterval > 999)
        {
            throw new Exception(ValidationStrings.WeeklyIntervalRange);
        }

        // Passes when at least one format is both ticked and has a non-blank path. A ticked format
        // with an empty path is not enough on its own, because && binds tighter than ||.
        if (ExportAsCsv && !string.IsNullOrWhiteSpace(ExportCsvPath) ||
            ExportAsExcel && !string.IsNullOrWhiteSpace(ExportExcelPath) ||
            ExportAsHtml && !string.IsNullOrWhiteSpace(ExportHtmlPath) ||
            ExportAsXml && !string.IsNullOrWhiteSpace(ExportXmlPath) ||
            ExportAsPdf && !string.IsNullOrWhiteSpace(ExportPdfPath) ||
            ExportAsJson && !string.IsNullOrWhiteSpace(ExportJsonPath))
        {
            // An export format is selected and a file path is specified.
        }
        else
        {
            throw new Exception(ValidationStrings.ExportFormatRequired);
        }

        // The age limit applies only while purging is on. Values of 0 or 100000 fail; 1 through
        // 99999 pass.
        if (OptionPurgeFiles && (OptionPurgeFilesOlderThan < 1 || OptionPurgeFilesOlderThan > 99999))
        {
            throw new Exception(ValidationStrings.PurgeFilesAgeInvalid);
        }

        // Email configuration is required only when sending is on and recipients are filled in.
        // Sending with no recipients passes here, and BuildActionArguments then writes no email
        // switch.
        if (OptionSendEmail && !string.IsNullOrWhiteSpace(OptionEmailRecipients) && !GlobalSettings.Instance.IsEmailConfigured)
        {
            throw new Exception(string.Format(ValidationStrings.EmailNotConfigured, GlobalStrings.ApplicationName));
        }

        // A non-empty error-log path must have some extension. The extension itself is not
        // compared.
        if (OptionSaveErrLog && !string.IsNullOrEmpty(OptionSaveErrLogPath) && string.IsNullOrEmpty(Path.GetExtension(OptionSaveErrLogPath)))
        {
            throw new Exception(ValidationStrings.ErrorLogPathMustBeCsv);
        }
        if (LoadExportConfig && !string.IsNullOrEmpty(ExportConfigPath))
        {
            bool validConfigFile = false;
            int i = 0;
            // Creating the reader opens the file, so a missing path throws here and reaches the
            // user through Save's catch.
            using var readerConfigFile = XmlReader.Create(ExportConfigPath);
            // Scans at most nine nodes from the start of the file for the export settings element.
            // The counter i rises after each successful Read and the loop stops when it reaches
            // 10, so the declaration, comments and whitespace nodes all count against that budget.
            while (readerConfigFile.Read() && (i += 1) < 10)
            {
                if (readerConfigFile.NodeType == XmlNodeType.Element &&
                    readerConfigFile.Name.Equals(GlobalSettings.ExportSettingsNode, StringComparison.OrdinalIgnoreCase))
                {
                    validConfigFile = true;
                    break;
                }
            }
            if (!validConfigFile)
            {
                throw new Exception(ValidationStrings.ExportConfigFileInvalid);
            }
        }
    }
    #endregion Validate Task Properties

    private void Save()
    {
        // Trimming comes before validation, so the checks and anything that later reads TaskName
        // see the same value: a name entered as "  Nightly " is checked and kept as "Nightly".
        TaskName = TaskName.Trim();

        try
        {
            Validate();
        }
        catch (Exception ex)
        {
            // Validation failures are sent as the exception object, while build failures below are
            // sent as a string, so listeners must handle both message types.
            WeakReferenceMessenger.Default.Send(ex);
            return;
        }

        try
        {
            // All kinds except Time receive StartDateTime through StartBoundary, while Time passes
            // it to its constructor. The fallback throws ArgumentException so that it lands in the
            // catch below.
            Trigger newTrigger = TriggerType switch
            {
                TaskTriggerType.Time => new TimeTrigger(StartDateTime),
                TaskTriggerType.Daily => new DailyTrigger(DailyInterval) { StartBoundary = StartDateTime },
                TaskTriggerType.Weekly => new WeeklyTrigger(WeeklyDays, WeeklyInterval) { StartBoundary = StartDateTime },
                TaskTriggerType.Monthly => new MonthlyTrigger(DayOfMonth, MonthsOfYear) { StartBoundary = StartDateTime },
                TaskTriggerType.MonthlyDOW => new MonthlyDOWTrigger(MonthlyDays, MonthsOfYear, WeeksOfMonth) { StartBoundary = StartDateTime },
                _ => throw new ArgumentException(ValidationStrings.InvalidSchedulingConfig),
            };
            // The trigger is built before anything is cleared, so a failure while building it
            // leaves the definition untouched. On success, exactly one trigger and one action
            // remain.
            _taskDefinition.Triggers.Clear();
            _taskDefinition.Triggers.Add(newTrigger);

            _taskDefinition.Actions.Clear();
            // The action always runs the application's own executable, with the switches from
            // BuildActionArguments and no working directory.
            _taskDefinition.Actions.Add(new ExecAction(GlobalStrings.AppExePath, BuildActionArguments(), null));
        }
        catch (ArgumentException savEx)
        {
            // Only ArgumentException is caught here, and the message is prefixed before sending.
            // Other exceptions thrown while updating the definition leave Save.
            WeakReferenceMessenger.Default.Send("Error building scheduled task: " + savEx.Message);
            return;
        }
        // Success is signalled by sending this instance tagged as Save, after the definition has
        // been updated.
        WeakReferenceMessenger.Default.Send(new TaggedValue(this, SaveTaskEventTypes.Save));
    }

    /// <summary>
    /// Builds the switch string that PopulateFromTask parses back. Each switch is appended directly
    /// with its quoted value, in this order: project, joined export paths, email, compression,
    /// error log, export config, subject, purge, append date/time.
    /// </summary>
    public string BuildActionArguments()
    {
        var taskCmdLine = new StringBuilder();

        taskCmdLine.Append(GlobalStrings.CommandLineSwitches.ProjStart + CommandLineParser.QuoteArgument(ProjectPath));
        // Export paths are joined in a fixed order (HTML, XML, CSV, Excel, PDF, JSON), with the
        // separator only between entries. With HTML and CSV chosen, the value is the HTML path,
        // the separator, then the CSV path, quoted once as a single argument.
        string exportPaths = string.Empty;
        if (ExportAsHtml && !string.IsNullOrEmpty(ExportHtmlPath))
        {
            exportPaths = ExportHtmlPath;
        }
        if (ExportAsXml && !string.IsNullOrEmpty(ExportXmlPath))
        {
            exportPaths += (string.IsNullOrEmpty(exportPaths) ? string.Empty : GlobalStrings.Common.ExportPathsSeparator) + ExportXmlPath;
        }
        if (ExportAsCsv && !string.IsNullOrEmpty(ExportCsvPath))
        {
            exportPaths += (string.IsNullOrEmpty(exportPaths) ? string.Empty : GlobalStrings.Common.ExportPathsSeparator) + ExportCsvPath;
        }
        if (ExportAsExcel && !string.IsNullOrEmpty(ExportExcelPath))
        {
            exportPaths += (string.IsNullOrEmpty(exportPaths) ? string.Empty : GlobalStrings.Common.ExportPathsSeparator) + ExportExcelPath;
        }
        if (ExportAsPdf && !string.IsNullOrEmpty(ExportPdfPath))
        {
            exportPaths += (string.IsNullOrEmpty(exportPaths) ? string.Empty : GlobalStrings.Common.ExportPathsSeparator) + ExportPdfPath;
        }
        if (ExportAsJson && !string.IsNullOrEmpty(ExportJsonPath))
        {
            exportPaths += (string.IsNullOrEmpty(exportPaths) ? string.Empty : GlobalStrings.Common.ExportPathsSeparator) + ExportJsonPath;
        }
        if (!string.IsNullOrEmpty(exportPaths))
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.ExportFile + CommandLineParser.QuoteArgument(exportPaths));
        }

        if (OptionSendEmail && !string.IsNullOrEmpty(OptionEmailRecipients))
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.Email + CommandLineParser.QuoteArgument(OptionEmailRecipients));
        }
        // One of the two compression switches is always written, so the choice is explicit either
        // way.
        taskCmdLine.Append(OptionAttachmentCompression ? GlobalStrings.CommandLineSwitches.CompressAttachment : GlobalStrings.CommandLineSwitches.NoCompressAttachment);
        if (OptionSaveErrLog && !string.IsNullOrEmpty(OptionSaveErrLogPath))
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.SaveErrors + CommandLineParser.QuoteArgument(OptionSaveErrLogPath));
            // The occurrences switch is written only along with an error-log path.
            if (OptionSaveErrLogOccurrences)
            {
                taskCmdLine.Append(GlobalStrings.CommandLineSwitches.SaveOccurrences);
            }
        }
        if (LoadExportConfig && !string.IsNullOrEmpty(ExportConfigPath))
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.ExportConfig + CommandLineParser.QuoteArgument(ExportConfigPath));
        }
        if (OptionSetEmailSubject && !string.IsNullOrEmpty(OptionEmailSubject))
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.EmailSubject + CommandLineParser.QuoteArgument(OptionEmailSubject));
        }
        // Purge is written only together with append date/time and a positive age, with the number
        // quoted: an age of 30 becomes the switch followed by "30".
        if (OptionAppendDateTime && OptionPurgeFiles && OptionPurgeFilesOlderThan > 0)
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.PurgeFiles + $"\"{OptionPurgeFilesOlderThan}\"");
        }
        if (OptionAppendDateTime)
        {
            taskCmdLine.Append(GlobalStrings.CommandLineSwitches.AppendDateTime);
        }
        return taskCmdLine.ToString();
    }

    /// <summary>
    /// These are computed from TriggerType and raised from its setter. The Time kind shows none of
    /// the three panels.
    /// </summary>
    public Visibility DailyPanelVisibility => TriggerType == TaskTriggerType.Daily ? Visibility.Visible : Visibility.Collapsed;
    public Visibility WeeklyPanelVisibility => TriggerType == TaskTriggerType.Weekly ? Visibility.Visible : Visibility.Collapsed;
    public Visibility MonthlyPanelVisibility => IsMonthlyView ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Both monthly kinds share one panel. Setting this to true picks the day-of-month kind;
    /// setting it to false changes nothing.
    /// </summary>
    public bool IsMonthlyView
    {
        get => TriggerType is TaskTriggerType.Monthly or TaskTriggerType.MonthlyDOW;

        set
        {
            if (value)
            {
                TriggerType = TaskTriggerType.Monthly;
            }
        }
    }

    #region IsWeeksOfMonthXYZ binding properties
    /// <summary>
    /// The week checkboxes read and toggle single bits of WeeksOfMonth. For example, unticking
    /// First when the mask holds First|Third leaves Third. Only the checkbox's own property is
    /// raised, since WeeksOfMonth has no notification.
    /// </summary>
    public bool WeeksOfMonthFirst
    {
        get => WeeksOfMonth.HasFlag(WhichWeek.FirstWeek);
        set
        {
            if (value)
            {
                WeeksOfMonth |= WhichWeek.FirstWeek;
            }
            else
            {
                WeeksOfMonth &= ~WhichWeek.FirstWeek;
            }
            OnPropertyChanged("WeeksOfMonthFirst");
        }
    }

    public bool WeeksOfMonthSecond
    {
        get => WeeksOfMonth.HasFlag(WhichWeek.SecondWeek);
        set
        {
            if (value)
            {
                WeeksOfMonth |= WhichWeek.SecondWeek;
            }
            else
            {
                WeeksOfMonth &= ~WhichWeek.SecondWeek;
            }
            OnPropertyChanged("WeeksOfMonthSecond");
        }
    }

    public bool WeeksOfMonthThird
    {
        get => WeeksOfMonth.HasFlag(WhichWeek.ThirdWeek);
        set
        {
            if (value)
            {
                WeeksOfMonth |= WhichWeek.ThirdWeek;
            }
            else
            {
                WeeksOfMonth &= ~WhichWeek.ThirdWeek;
            }
            OnPropertyChanged("WeeksOfMonthThird");
        }
    }

    public bool WeeksOfMonthFourth
    {
        get => WeeksOfMonth.HasFlag(WhichWeek.FourthWeek);
        set
        {
            if (value)
            {
                WeeksOfMonth |= WhichWeek.FourthWeek;
            }
            else
            {
                WeeksOfMonth &= ~WhichWeek.FourthWeek;
            }
            OnPropertyChanged("WeeksOfMonthFourth");
        }
    }

    public bool WeeksOfMonthLast
    {
        get => WeeksOfMonth.HasFlag(WhichWeek.LastWeek);
        set
        {
            if (value)
            {
                WeeksOfMonth |= WhichWeek.LastWeek;
            }
            else
            {
                WeeksOfMonth &= ~WhichWeek.LastWeek;
            }
            OnPropertyChanged("WeeksOfMonthLast");
        }
    }
    #endregion IsWeeksOfMonthXYZ binding properties

    #region IsWeeklyDayXYZ binding properties
    /// <summary>
    /// Each weekday box reads one bit of WeeklyDays and toggles it through SetWeeklyDay. Only the
    /// box's own property is raised.
    /// </summary>
    public bool WeeklyDaySunday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Sunday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Sunday, value);
            OnPropertyChanged("WeeklyDaySunday");
        }
    }

    public bool WeeklyDayMonday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Monday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Monday, value);
            OnPropertyChanged("WeeklyDayMonday");
        }
    }

    public bool WeeklyDayTuesday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Tuesday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Tuesday, value);
            OnPropertyChanged("WeeklyDayTuesday");
        }
    }

    public bool WeeklyDayWednesday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Wednesday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Wednesday, value);
            OnPropertyChanged("WeeklyDayWednesday");
        }
    }

    public bool WeeklyDayThursday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Thursday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Thursday, value);
            OnPropertyChanged("WeeklyDayThursday");
        }
    }

    public bool WeeklyDayFriday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Friday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Friday, value);
            OnPropertyChanged("WeeklyDayFriday");
        }
    }

    public bool WeeklyDaySaturday
    {
        get => WeeklyDays.HasFlag(DaysOfTheWeek.Saturday);
        set
        {
            SetWeeklyDay(DaysOfTheWeek.Saturday, value);
            OnPropertyChanged("WeeklyDaySaturday");
        }
    }

    /// <summary>
    /// Sets or clears one bit and keeps the others. Clearing every box leaves WeeklyDays with no
    /// bits set.
    /// </summary>
    private void SetWeeklyDay(DaysOfTheWeek day, bool value)
    {
        if (value)
        {
            WeeklyDays |= day;
        }
        else
        {
            WeeklyDays &= ~day;
        }
    }
    #endregion IsWeeklyDayXYZ binding properties

    #region IsMonthlyDayXYZ binding properties
    /// <summary>
    /// Same pattern as the weekly boxes, but on MonthlyDays, which only the day-of-week monthly
    /// trigger uses when saving.
    /// </summary>
    public bool MonthlyDaySunday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Sunday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Sunday, value);
            OnPropertyChanged("MonthlyDaySunday");
        }
    }

    public bool MonthlyDayMonday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Monday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Monday, value);
            OnPropertyChanged("MonthlyDayMonday");
        }
    }

    public bool MonthlyDayTuesday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Tuesday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Tuesday, value);
            OnPropertyChanged("MonthlyDayTuesday");
        }
    }

    public bool MonthlyDayWednesday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Wednesday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Wednesday, value);
            OnPropertyChanged("MonthlyDayWednesday");
        }
    }

    public bool MonthlyDayThursday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Thursday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Thursday, value);
            OnPropertyChanged("MonthlyDayThursday");
        }
    }

    public bool MonthlyDayFriday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Friday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Friday, value);
            OnPropertyChanged("MonthlyDayFriday");
        }
    }

    public bool MonthlyDaySaturday
    {
        get => MonthlyDays.HasFlag(DaysOfTheWeek.Saturday);
        set
        {
            SetMonthlyDay(DaysOfTheWeek.Saturday, value);
            OnPropertyChanged("MonthlyDaySaturday");
        }
    }

    /// <summary>
    /// Mirrors SetWeeklyDay for MonthlyDays: sets or clears one day's bit and leaves the rest.
    /// </summary>
    private void SetMonthlyDay(DaysOfTheWeek day, bool value)
    {
        if (value)
        {
            MonthlyDays |= day;
        }
        else
        {
            MonthlyDays &= ~day;
        }
    }
    #endregion IsMonthlyDayXYZ binding properties
}
