/*
 * Builds the PDF export of a permissions project with QuestPDF. GenerateReport sizes the shared
 * progress object and creates a document whose single page template RenderPdf fills. It then
 * writes the PDF to a temporary file on a background task, polls for cancellation and moves the
 * finished file to the export path. RenderPdf lays out a title, a project summary and a table of
 * contents, then one page-broken section for each enabled option, then the statistics sections;
 * each section registers the name that the contents link points to. Large folder and file tables
 * are split into lazily composed 2000-row chunks, and the colours, logo bytes and library license
 * are set once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Resources;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using static Telerik.Windows.Controls.Windows11Palette;
using InvalidEnumArgumentException = System.ComponentModel.InvalidEnumArgumentException;

namespace PermissionsReporter.Views
{
	/// <summary>
	/// Page size and orientation are per-instance settings that RenderPdf reads when it builds the
	/// page template, so set them before calling GenerateReport.
	/// </summary>
	public sealed class PermissionsReportBuilder : ExportReportBase
	{
		/// <summary>
		/// RenderPdf's switch maps any value other than A4 or Legal to Letter.
		/// </summary>
		public enum PdfPageSize
		{
			Letter,
			A4,
			Legal
		}

		/// <summary>
		/// Landscape swaps the chosen size's width and height through QuestPDF's Landscape().
		/// </summary>
		public enum PdfPageOrientation
		{
			Portrait,
			Landscape
		}

		/// <summary>
		/// Hex colour strings shared by every render method; all of them are assigned once in the
		/// static constructor.
		/// </summary>
		private static readonly string TitleColor;
		
		private static readonly string TextColor;
		private static readonly string SectionTitleColor;
		private static readonly string RiskTextColor;
		private static readonly string HalftoneColor;
		private static readonly string BackgroundColor;
		private static readonly string AlternateRowColor;
		private static readonly string DescriptionForeGroundColor;
		/// <summary>
		/// Raw bytes of the header logo resource, or null when it could not be loaded;
		/// RenderReportTitle then leaves the logo column empty.
		/// </summary>
		private static readonly byte[]? HeaderLogoData;
		/// <summary>
		/// Last status sent by SetProgressStatus, kept so repeats can be skipped; GenerateReport
		/// resets it to null at the start of each run, so the first status of a new run is always
		/// sent.
		/// </summary>
		private string? progressStatus;
		/// <summary>
		/// Until the setters are called, reports use a landscape Letter page.
		/// </summary>
		private PdfPageSize pageSize = PdfPageSize.Letter;
		private PdfPageOrientation pageOrientation = PdfPageOrientation.Landscape;

		/// <summary>
		/// Runs once before the class is first used, so the colours, logo and QuestPDF license are
		/// in place before any document is composed. Palette colours go through ColorToString,
		/// which drops their alpha channel.
		/// </summary>
		static PermissionsReportBuilder()
		{
			TitleColor = ColorToString(Palette.AccentColor);
			TextColor = ColorToString(Palette.PrimaryForegroundColor);
			SectionTitleColor = ColorToString(Palette.TertiaryForegroundColor);
			RiskTextColor = ColorToString(Palette.ValidationColor);
			BackgroundColor = Colors.White;
			HalftoneColor = $"#FFFFE2E2";
			AlternateRowColor = $"#FFF2F2F2";
			DescriptionForeGroundColor = Colors.White;
			HeaderLogoData = LoadHeaderLogoData();

			// The library license type is set process-wide here, before any document is generated.
			QuestPDF.Settings.License = LicenseType.Professional;
		}

		public override bool IsCachingEnabled => true;

		public PdfPageSize GetPageSize()
		{
			return pageSize;
		}

		public void SetPageSize(PdfPageSize value)
		{
			pageSize = value;
		}

		public PdfPageOrientation GetPageOrientation()
		{
			return pageOrientation;
		}

		public void SetPageOrientation(PdfPageOrientation value)
		{
			pageOrientation = value;
		}

		/// <summary>
		/// Forwards a status to the progress object only when it differs from the last one sent, so
		/// chunk callbacks that repeat the same section title do not resend it each time.
		/// </summary>
		private void SetProgressStatus(string status)
		{
			if (progressStatus != status)
			{
				progressStatus = status;
				GetProgress().SetStatus(status);
			}
		}

		/// <summary>
		/// Copies the whole resource stream into a byte array so QuestPDF can embed the image. A
		/// missing resource gives null, and the empty catch turns any exception into the same
		/// missing-logo case.
		/// </summary>
		private static byte[]? LoadHeaderLogoData()
		{
			try
			{
				var resource = System.Windows.Application.GetResourceStream(new Uri(HeaderLogoUri));
				if (resource != null)
				{
					using (var stream = new MemoryStream())
					{
						resource.Stream.CopyTo(stream);
						return stream.ToArray();
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Steps are: reset status, size progress, build the document, write it to a temp file on a
		/// background task, wait while polling for cancellation, then move the file into place. A
		/// cancellation at any point returns without touching the export path; any other failure is
		/// logged with the export path and rethrown.
		/// </summary>
		public override void GenerateReport(ExportOptions cancellationToken)
		{
			try
			{
				progressStatus = null;
				// The progress total is one step per permissions-table row and one per file
				// permission entry when those sections are on, plus CountReportSteps for the rest.
				// For example, 4,500 folder rows and 300 files give 4,800 plus that count.
				long totalSteps = 0;
				if (cancellationToken.IncludeFolderData)
				{
					totalSteps += GetProject().CountPermissionsTableRows(cancellationToken.IncludePermissionsTableGroupMembers);
				}
				if (cancellationToken.IncludeFilePermissionsData)
				{
					totalSteps += GetProject().GetFilePermissions().Count;
				}
				GetProgress().SetTotalSteps(CountReportSteps(cancellationToken, 2) + totalSteps);
				// These are process-wide QuestPDF settings. With glyph checking off, text
				// containing characters the font lacks does not stop generation.
				QuestPDF.Settings.EnableCaching = true;
				QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;
				// RenderPdf is passed in as the composition handler, and the options object is
				// captured so that every section sees the same settings.
				var document = Document
								.Create(container => RenderPdf(container, cancellationToken))
								.WithSettings(
								new DocumentSettings
								{
									ImageCompressionQuality = ImageCompressionQuality.High,
								});

				// Returning here leaves no temp file behind, because nothing has been written yet.
				if (IsCanceled())
				{
					return;
				}

				var tempRoot = Path.GetTempPath();
				// The GUID in the name keeps repeated or concurrent exports from sharing a temp
				// file. Writing there first means a failed or cancelled render never leaves a
				// partial PDF at the export path.
				var tempPath = Path.Combine(tempRoot, $"PermissionsReporter.pdf.{Guid.NewGuid():N}.parquet.tmp");
				// PDF generation runs on a thread-pool task so this thread can keep polling
				// IsCanceled.
				var renderTask = Task.Run(() =>
				{
					using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 65536, FileOptions.SequentialScan))
					{
						document.GeneratePdf(stream);
						stream.Flush();
					}
				});
				// Polls every 200 ms. On cancel, the task is not awaited; instead a continuation
				// deletes the temp file once the task finishes, ignoring errors, because the
				// stream stays open until then.
				while (!renderTask.IsCompleted)
				{
					if (IsCanceled())
					{
						renderTask.ContinueWith(_ => LanguageUtils.IgnoreErrors(() => File.Delete(tempPath)));
						return;
					}

					Task.WaitAny(new[] { renderTask }, 200);
				}

				// Cancellation can arrive after the task has finished but before this check. In
				// that case the completed file is deleted instead of moved.
				if (IsCanceled())
				{
					LanguageUtils.IgnoreErrors(() => File.Delete(tempPath));
					return;
				}

				// The task's AggregateException is unwrapped so the caller and the log see the
				// real error; the outer exception is used only when it has no inner one.
				if (renderTask.IsFaulted)
				{
					LanguageUtils.IgnoreErrors(() => File.Delete(tempPath));
					throw renderTask.Exception!.InnerException ?? renderTask.Exception!;
				}

				// overwrite: true lets an existing file at the export path be replaced.
				File.Move(tempPath, cancellationToken.GetExportPath(), overwrite: true);
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				// The filter lets OperationCanceledException pass through unlogged; every other
				// exception is logged with the export path and rethrown unchanged.
				var msg = "Failed to export PDF: " + e.Message;
				Logger.Instance.AddError(msg, cancellationToken.GetExportPath());
				throw;
			}
		}

		/// <summary>
		/// Formats as #RRGGBB and drops alpha: R=255, G=0, B=128 gives "#FF0080".
		/// </summary>
		private static string ColorToString(System.Windows.Media.Color color)
		{
			return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
		}

		/// <summary>
		/// Describes a single page template whose content column holds every section; QuestPDF
		/// flows it over as many pages as needed. Sections appear in a fixed order, each starts on
		/// a new page and none starts once IsCanceled is true, with the statistics sections last.
		/// </summary>
		private void RenderPdf(IDocumentContainer container, ExportOptions cancellationToken)
		{
			container
				.Page(page =>
				{
					// Any size other than A4 or Legal, including Letter itself, maps to Letter.
					var size = pageSize switch 
					{
						PdfPageSize.A4 => PageSizes.A4,
						PdfPageSize.Legal => PageSizes.Legal,
						_ => PageSizes.Letter,
					};
					page.Size(pageOrientation == PdfPageOrientation.Landscape ? size.Landscape() : size);
					page.Margin(1, Unit.Centimetre);
					// Size 7 is the default for all text; headings and nested tables set their own
					// sizes.
					page.DefaultTextStyle(x => x.FontSize(7).FontFamily(DefaultFontFamily));
					page.Content()
						.Column(column =>
						{
							RenderReportTitle(column.Item());
							RenderProjectFolders(column);
							RenderReportContents(column, cancellationToken);
							// The status shown is the section title, which is also the name that
							// section registers as its link target.
							if (cancellationToken.IncludeFolderData && !IsCanceled())
							{
								GetProgress().SetStatus(GetFolderReportTitle());
								column.Item().PageBreak();
								RenderPermissionsTable(column, cancellationToken);
							}
							if (cancellationToken.IncludeFilePermissionsData && !IsCanceled())
							{
								GetProgress().SetStatus(GetFileReportTitle());
								column.Item().PageBreak();
								RenderFilePermissions(column, cancellationToken);
							}
							if (cancellationToken.IncludeOwnerData && !IsCanceled())
							{
								GetProgress().SetStatus(GetOwnerReportTitle());
								column.Item().PageBreak();
								RenderOwnerData(column, cancellationToken);
							}
							if (cancellationToken.IncludeSharePermissionsData && !IsCanceled())
							{
								GetProgress().SetStatus(GetShareReportTitle());
								column.Item().PageBreak();
								RenderSharePermissions(column, cancellationToken);
							}
							if (cancellationToken.IncludePrincipalsReport && !IsCanceled())
							{
								GetProgress().SetStatus(GetPrincipalsReportTitle());
								column.Item().PageBreak();
								RenderPrincipalReports(column, cancellationToken);
							}
							if (cancellationToken.IncludeEventLogData && !IsCanceled())
							{
								GetProgress().SetStatus(GetEventLogReportTitle());
								column.Item().PageBreak();
								RenderEventLogViewer(column);
							}
							if (!IsCanceled())
							{
								RenderReportStatistics(column, cancellationToken);
							}
						});
					// The footer text is the localized label plus the current page number, or "?"
					// if the number is null.
					page
						.Footer()
						.AlignCenter()
						.Text(text =>
						{
							text.Span(ExportStrings.PageFooterLabel + ": ");
							text.CurrentPageNumber().Format(x => x?.ToString() ?? "?");
						});
				});
			// The detail line reports that PDF rendering is under way once every section has been
			// described.
			GetProgress().SetDetail(ExportStrings.RenderingPdfLabel);
		}

		/// <summary>
		/// Builds a row split 1:3. The left part holds the logo, fitted to the width of its
		/// quarter, when logo bytes exist. The right part holds the right-aligned application name
		/// and the creation time.
		/// </summary>
		private static void RenderReportTitle(IContainer container)
		{
			container.Row(row =>
			{
				row.RelativeItem(1).Column(column =>
				{
					if (HeaderLogoData != null)
					{
						column.Item()
							.Image(HeaderLogoData)
							.FitWidth();
					}
				});
				row.RelativeItem(3).Column(column =>
				{
					column.Item()
						.AlignRight()
						.Text(GlobalStrings.ApplicationNameWithVersion)
						.FontSize(20)
						.Bold()
						.FontColor(TextColor);
					// The creation time uses the current culture's general short date/time
					// pattern.
					column.Item()
						.AlignRight()
						.Text($"{ExportStrings.ReportCreatedLabel}: {DateTime.Now:g}")
						.FontSize(10)
						.FontColor(SectionTitleColor);
				});
			});
		}

		/// <summary>
		/// Table of contents: one link for each enabled report section and, if any exist, one for
		/// each statistics section. Link names must equal the names passed to Section(...) in the
		/// matching render method, or the link has no target.
		/// </summary>
		private static void RenderReportContents(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(contentsColumn =>
			{
				// An item with only padding acts as a vertical spacer.
				contentsColumn
					.Item()
					.PaddingTop(20);
				contentsColumn
					.Item()
					.Text(ExportStrings.ReportContentsLabel)
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				contentsColumn
					.Item()
					.PaddingVertical(5);

				// Listed in the same order RenderPdf renders the sections, so the contents match
				// the document.
				IEnumerable<(string Label, bool IncludeReport)> contents =
				[
					(GetFolderReportTitle(), cancellationToken.IncludeFolderData),
					(GetFileReportTitle(), cancellationToken.IncludeFilePermissionsData),
					(GetOwnerReportTitle(), cancellationToken.IncludeOwnerData),
					(GetShareReportTitle(), cancellationToken.IncludeSharePermissionsData),
					(GetPrincipalsReportTitle(), cancellationToken.IncludePrincipalsReport),
					(GetEventLogReportTitle(), cancellationToken.IncludeEventLogData)
				];

				// Only enabled sections get a link, and the label doubles as the link target name.
				contents
					.Where(item => item.IncludeReport)
					.ToList()
					.ForEach(item =>
						contentsColumn.Item().Text(text =>
						{
							text.Element().SectionLink(item.Label).Text(item.Label ?? string.Empty).FontSize(10).FontColor(TitleColor).Underline();
						}));

				// RenderReportStatistics calls the same provider; both calls must yield the same
				// sections for these links to resolve. The link target is SectionId, while the
				// visible text is SectionName.
				var sectionsWithStatistics = ReportSectionProvider.GetSectionsWithStatistics(cancellationToken);
				if (sectionsWithStatistics.Count > 0)
				{
					contentsColumn
						.Item()
						.PaddingTop(10);
					contentsColumn
						.Item()
						.Text(ExportStrings.StatisticsHeaderColon)
						.FontSize(12)
						.Bold()
						.FontColor(SectionTitleColor);
					contentsColumn
						.Item()
						.PaddingVertical(5);

					foreach (var section in sectionsWithStatistics)
					{
						contentsColumn
							.Item()
							.Text(text =>
							{
								text.Element().SectionLink(section.SectionId).Text(section.SectionName ?? string.Empty).FontSize(10).FontColor(TitleColor).Underline();
							});
					}
				}
			});
		}

		/// <summary>
		/// Summary lines under the title: the project's folder paths, its excluded paths and its
		/// current filter status.
		/// </summary>
		private void RenderProjectFolders(ColumnDescriptor column)
		{
			column.Item().Column(foldersColumn =>
			{
				foldersColumn
					.Item()
					.PaddingVertical(10);
				foldersColumn
					.Item()
					.Text(ExportStrings.ProjectPathsLabel + ": " + global::PermissionsReporter.Model.Project.Instance.FolderPathsString)
					.FontSize(10)
					.FontColor(TextColor);
				foldersColumn
					.Item()
					.Text(ExportStrings.ExcludedPathsLabel + ": " + global::PermissionsReporter.Model.Project.Instance.ExcludedFolderPathsString)
					.FontSize(10)
					.FontColor(TextColor);
				foldersColumn
					.Item()
					.Text($"{ExportStrings.FilterStatusLabel}: {GetProject().GetFilterStatus()}")
					.FontSize(10)
					.FontColor(TextColor);
			});
		}

		/// <summary>
		/// Each statistics section gets its own page and one progress step. After a cancellation
		/// the loop stops before the next section.
		/// </summary>
		private void RenderReportStatistics(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			foreach (var section in ReportSectionProvider.GetSectionsWithStatistics(cancellationToken))
			{
				if (IsCanceled())
				{
					return;
				}

				GetProgress().SetStatus(section.SectionName);
				column.Item().PageBreak();
				RenderReportStatisticsSection(column, section);
				GetProgress().Advance(1);
			}
		}

		/// <summary>
		/// Renders a heading registered under SectionId, then each metric group's title followed by
		/// its metrics. Value metrics become one-row tables of label and value at widths 3:2. Table
		/// and Breakdown metrics become full tables with one equal-width column per header. Any
		/// other kind, and table metrics with no TableData, add nothing.
		/// </summary>
		private void RenderReportStatisticsSection(ColumnDescriptor column, ReportSection section)
		{
			column.Item().Column(sectionColumn =>
			{
				sectionColumn
					.Item()
					.Section(section.SectionId)
					.Text(section.SectionName)
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				sectionColumn
					.Item()
					.PaddingVertical(5);

				foreach (var metricGroup in section.GetDetailedMetrics())
				{
					if (IsCanceled())
					{
						return;
					}

					sectionColumn
						.Item()
						.PaddingTop(5)
						.Text(metricGroup.GetTitle())
						.FontSize(10)
						.Italic()
						.FontColor(SectionTitleColor);

					foreach (var metric in metricGroup.GetMetrics())
					{
						switch (metric.Type)
						{
							case MetricKind.Value:
								sectionColumn.Item().Table(table =>
								{
									table.ColumnsDefinition(columns =>
									{
										columns.RelativeColumn(3);
										columns.RelativeColumn(2);
									});
									table.Cell().Background(Colors.Grey.Lighten2).Padding(2).Text(metric.Label);
									table.Cell().Background(Colors.Grey.Lighten2).Padding(2).Text(metric.Value);
								});
								break;
							case MetricKind.Table:
							case MetricKind.Breakdown:
								if (metric.TableData != null)
								{
									sectionColumn.Item().Table(table =>
									{
										// The column count comes from the headers, so each row
										// must supply that many values or the following cells
										// shift into the next row.
										var columnCount = metric.TableData.GetColumnHeaders().Count;
										table.ColumnsDefinition(columns =>
										{
											for (var i = 0; i < columnCount; i++)
											{
												columns.RelativeColumn(1);
											}
										});

										table.Header(header =>
										{
											foreach (var heading in metric.TableData.GetColumnHeaders())
											{
												header.Cell()
													.Background(TitleColor)
													.Padding(5)
													.Text(heading)
													.FontColor(Colors.White)
													.Bold();
											}
										});

										// Striping counts from 1: the first row is plain, the
										// second grey, and so on.
										var rowIndex = 0;
										foreach (var row in metric.TableData.GetRows())
										{
											rowIndex++;
											foreach (var value in row)
											{
												table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2).Text(value);
											}
										}
									});
								}
								break;
						}
					}

					sectionColumn
						.Item()
						.PaddingBottom(5);
				}
			});
		}

		/// <summary>
		/// Folder permissions section. Rows are sorted by path, then account type, then account
		/// name, and split into lazily composed tables of at most 2000 rows, each with its own
		/// header.
		/// </summary>
		private void RenderPermissionsTable(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(folderColumn =>
			{
				folderColumn
					.Item()
					.Section(GetFolderReportTitle())
					.Text(GetFolderReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				// The advanced-permission legend is added only when that column is selected.
				if (cancellationToken.FolderPermissionsColumns.Any(c => c.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.AdvancedPermissions))
				{
					folderColumn.Item().Text(PermissionsItem.GetAdvancedFilesystemPermissionDetails()).FontSize(7).Italic().FontColor(Colors.Grey.Medium);
				}
				folderColumn.Item().PaddingVertical(5);

				// The group-members option here must match the one passed to
				// CountPermissionsTableRows in GenerateReport, so that progress steps line up with
				// rows. ToList lets the chunks index rows by position.
				var sortedTableData = GetProject()
					.GetPermissionsTableData(true, cancellationToken.IncludePermissionsTableGroupMembers)
					.OrderBy(p => p.FullPath)
					.ThenBy(p => p.TypeString)
					.ThenBy(p => p.AccountName)
					.ToList();

				// With no rows, the section still shows the header plus one italic cell spanning
				// every selected column.
				if (sortedTableData.Count == 0)
				{
					folderColumn.Item().Table(table =>
					{
						AddTableHeader(table, cancellationToken);
						table.Cell().ColumnSpan((uint)cancellationToken.FolderPermissionsColumns.Count)
									 .Padding(10)
									 .Text(CommonStrings.NoItemsText)
									 .Italic()
									 .AlignCenter();
					});
					return;
				}

				// Chunking example: 4,500 rows give offsets 0, 2000 and 4000, with slices of 2000,
				// 2000 and 500. start and slice are copied on each iteration because the lambda
				// runs later, and the loop variable offset is shared across iterations.
				const int MaxTableRows = 2000;
				for (var offset = 0; offset < sortedTableData.Count; offset += MaxTableRows)
				{
					var start = offset;
					var slice = Math.Min(MaxTableRows, sortedTableData.Count - offset);
					var renderedRows = 0;
					// renderedRows is declared per chunk. It caps at two the number of callback
					// runs that advance progress for this chunk, each by the slice size.
					folderColumn.Item().Lazy(chunk =>
					{
						if (IsCanceled())
						{
							return;
						}
						if (renderedRows < 2)
						{
							renderedRows++;
							SetProgressStatus(GetFolderReportTitle());
							GetProgress().Advance(slice);
						}
						chunk.Table(table =>
						{
							AddTableHeader(table, cancellationToken);
							RenderTableRows(table, sortedTableData, start, slice, cancellationToken);
						});
					});
				}
			});
		}

		/// <summary>
		/// Writes rows startIndex through startIndex+count-1 of the sorted list, one cell per
		/// selected column in column order. Shading uses the global row index, so striping
		/// continues across chunk boundaries: index 2000, the first row of the second chunk,
		/// becomes 2001, which is odd, so it is plain like index 0.
		/// </summary>
		private void RenderTableRows(
			TableDescriptor table,
			List<FolderPermissionEntry> sortedTableData,
			int startIndex,
			int count,
			ExportOptions cancellationToken)
		{
			var columnCount = cancellationToken.FolderPermissionsColumns.Count;
			for (var rowIndex = startIndex; rowIndex < startIndex + count; rowIndex++)
			{
				if (IsCanceled())
				{
					break;
				}
				var myData = sortedTableData[rowIndex];
				// Adding 1 makes index 0 count as row 1, so the first row is plain and the second
				// grey.
				var rowIsEven = (rowIndex + 1) % 2 == 0;
				for (var col = 0; col < columnCount; col++)
				{
					var column = cancellationToken.FolderPermissionsColumns[col];
					var cell = table.Cell().Background(rowIsEven ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2);
					// Basic permission cells take their background and text colours from the entry
					// itself instead of the stripe.
					if (column.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.BasicPermissions)
					{
						cell.Background(ColorToString(myData.DescriptionBackGroundColor.Color))
							.Text(GetPermissionsTableCellValue(column, myData))
							.FontColor(ColorToString(myData.DescriptionForeGroundColor.Color));
					}
					else if (column.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.Risk && myData.Parent.State != default)
					{
						// Risk text is coloured only when the entry's parent has a non-default
						// state; otherwise the cell falls to the plain branch below.
						cell.Text(GetPermissionsTableCellValue(column, myData))
							.FontColor(RiskTextColor);
					}
					else
					{
						// Null values print as empty text.
						cell.Text(GetPermissionsTableCellValue(column, myData) ?? string.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Maps a selected column to the entry's display string. A column value outside these cases
		/// throws InvalidEnumArgumentException, which faults the render task; GenerateReport then
		/// logs the error and rethrows it.
		/// </summary>
		private static string? GetPermissionsTableCellValue(FolderPermissionsColumn column, FolderPermissionEntry data)
		{
			return column.FolderPermissionsColumnOption switch
			{
				FolderPermissionsColumnEnum.Path => data.FullPath,
				FolderPermissionsColumnEnum.AccountType => data.TypeString,
				FolderPermissionsColumnEnum.AccountName => data.AccountName,
				FolderPermissionsColumnEnum.Sid => data.SidString,
				FolderPermissionsColumnEnum.HistoricalSid => data.HistoricalSidString,
				FolderPermissionsColumnEnum.ParentGroupName => data.ParentGroupName,
				FolderPermissionsColumnEnum.AccessType => data.AllowDenyString,
				FolderPermissionsColumnEnum.IsInherited => BoolTextFormatter.FormatBoolean(data.IsInherited),
				FolderPermissionsColumnEnum.Owner => data.Owner,
				FolderPermissionsColumnEnum.Modified => data.Modified.ToString(),
				FolderPermissionsColumnEnum.BasicPermissions => data.BasicPermissionDescription,
				FolderPermissionsColumnEnum.AccessScope => data.ScopeString,
				FolderPermissionsColumnEnum.AdvancedPermissions => data.GetAdvancedPermissionsString(),
				FolderPermissionsColumnEnum.DisplayName => data.DisplayName,
				FolderPermissionsColumnEnum.Depth => data.Depth.ToString(),
				FolderPermissionsColumnEnum.AccountEnabled => data.GetAccountEnabledString(),
				FolderPermissionsColumnEnum.ScanState => data.ScanStateString,
				FolderPermissionsColumnEnum.Risk => data.RiskString,
				_ => throw new InvalidEnumArgumentException()
			};
		}

		/// <summary>
		/// File permissions section, sorted by full path and split into 2000-row lazy tables the
		/// same way as the folder section.
		/// </summary>
		private void RenderFilePermissions(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(fileColumn =>
			{
				fileColumn
					.Item()
					.Section(GetFileReportTitle())
					.Text(GetFileReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				fileColumn
					.Item()
					.PaddingVertical(5);

				// ToList lets the chunks index rows by position.
				var filePermissions = GetProject().GetFilePermissions().OrderBy(p => p.FullPath).ToList();
				if (filePermissions.Count == 0)
				{
					fileColumn
						.Item()
						.Table(table =>
						{
							AddFileTableHeader(table, cancellationToken);
							table.Cell().ColumnSpan((uint)cancellationToken.FilePermissionsColumns.Count)
								 .Padding(10)
								 .Text(CommonStrings.NoItemsText)
								 .Italic();
						});
					return;
				}

				// When either option is on, ordinary rows all use BackgroundColor instead of grey
				// stripes, and only rows with diffs or overexposed entries are highlighted.
				var includeDiffData = cancellationToken.IncludeFilePermissionsDiffData || cancellationToken.IncludeOverexposedFilePermissions;

				const int MaxTableRows = 2000;
				for (var offset = 0; offset < filePermissions.Count; offset += MaxTableRows)
				{
					var start = offset;
					var slice = Math.Min(MaxTableRows, filePermissions.Count - offset);
					var renderedRows = 0;
					fileColumn.Item().Lazy(chunk =>
					{
						if (IsCanceled())
						{
							return;
						}
						if (renderedRows < 2)
						{
							renderedRows++;
							SetProgressStatus(GetFileReportTitle());
							GetProgress().Advance(slice);
						}
						chunk.Table(table =>
						{
							AddFileTableHeader(table, cancellationToken);
							RenderFilePermissionRows(table, filePermissions, start, slice, cancellationToken, includeDiffData);
						});
					});
				}
			});
		}

		/// <summary>
		/// Each file row can be followed by up to two full-width boxes, each drawn as a nested
		/// table: its permission differences first, then its overexposed entries.
		/// </summary>
		private void RenderFilePermissionRows(
			TableDescriptor table,
			List<FileAccessEntry> filePermissions,
			int startIndex,
			int count,
			ExportOptions cancellationToken,
			bool includeDiffData)
		{
			var columnCount = cancellationToken.FilePermissionsColumns.Count;
			for (var rowIndex = startIndex; rowIndex < startIndex + count; rowIndex++)
			{
				var myFilePermission = filePermissions[rowIndex];
				if (IsCanceled())
				{
					break;
				}
				var rowIsEven = (rowIndex + 1) % 2 == 0;
				// A row is highlighted only when an enabled option matches data on it: diffs need
				// the diff option, and overexposed entries need the overexposed option.
				var showDiffRow = (cancellationToken.IncludeFilePermissionsDiffData && myFilePermission.HasDiffPermissions) || (cancellationToken.IncludeOverexposedFilePermissions && myFilePermission.HasOverExposedEntries);
				for (var col = 0; col < columnCount; col++)
				{
					var column = cancellationToken.FilePermissionsColumns[col];
					// An unknown column throws InvalidEnumArgumentException, which fails the whole
					// export.
					var cellValue = column.FilePermissionsColumnOption switch
					{
						FilePermissionsColumnEnum.Name => myFilePermission.Name,
						FilePermissionsColumnEnum.IsInherited => BoolTextFormatter.FormatBoolean(myFilePermission.IsInherited),
						FilePermissionsColumnEnum.IsOverexposed => BoolTextFormatter.FormatBoolean(myFilePermission.IsOverExposed),
						FilePermissionsColumnEnum.Owner => myFilePermission.Owner,
						FilePermissionsColumnEnum.Modified => myFilePermission.Modified.ToString(),
						FilePermissionsColumnEnum.Reason => myFilePermission.ReasonString,
						FilePermissionsColumnEnum.Folder => myFilePermission.FolderPath,
						_ => throw new InvalidEnumArgumentException()
					};
					var cell = table.Cell();
					if (showDiffRow)
					{
						cell.Background(AlternateRowColor).Padding(2).Text(cellValue ?? string.Empty).FontColor(DescriptionForeGroundColor).SemiBold();
					}
					else
					{
						// The cast is needed because BackgroundColor is stored as a string, while
						// the other branch of the conditional is a QuestPDF Color.
						cell.Background(!includeDiffData && rowIsEven ? Colors.Grey.Lighten2 : (Color)BackgroundColor).Padding(2).Text(cellValue ?? string.Empty);
					}
				}

				// The diff box needs the option, the flag and a non-null list; the overexposed box
				// below checks the same three things.
				var hasFileDiffData = cancellationToken.IncludeFilePermissionsDiffData && myFilePermission.HasDiffPermissions && myFilePermission.FilePermissionsDiffs != null;
				if (hasFileDiffData)
				{
					// The span covers every selected column, and ShowEntire keeps the nested box
					// from splitting across a page break.
					table
						.Cell()
						.ColumnSpan((uint)columnCount)
						.Background(HalftoneColor)
						.PaddingTop(5)
						.PaddingLeft(5)
						.PaddingRight(5)
						.PaddingBottom(5)
						.ShowEntire()
						.Table((TableDescriptor innerTable) =>
						{
							RenderFileDiffTable(innerTable, myFilePermission.FilePermissionsDiffs!);
						});
				}

				if (cancellationToken.IncludeOverexposedFilePermissions && myFilePermission.HasOverExposedEntries && myFilePermission.OverExposedEntries != null)
				{
					// Top padding is 0 when a diff box was just added above, so the two boxes sit
					// flush as one band.
					table
						.Cell()
						.ColumnSpan((uint)columnCount)
						.Background(HalftoneColor)
						.PaddingTop(hasFileDiffData ? 0 : 5)
						.PaddingLeft(5)
						.PaddingRight(5)
						.PaddingBottom(5)
						.ShowEntire()
						.Table((TableDescriptor innerTable) =>
						{
							RenderFileOverExposedTable(innerTable, myFilePermission.OverExposedEntries!);
						});
				}
			}
		}

		/// <summary>
		/// The columns are every value of FilePermissionsDiffColumnEnum in enum order, so this
		/// column set is fixed rather than chosen in the options.
		/// </summary>
		private static void RenderFileDiffTable(TableDescriptor table, IList<FilePermissionsDiffEntry> filePermissionsDiffs)
		{
			var FilePermissionsDiffColumns = Enum.GetValues<FilePermissionsDiffColumnEnum>().ToList();
			table.ColumnsDefinition(columns =>
										   {
											   // Each width comes from the column's ExportColWidth
											   // attribute, or 200 when it has none, taken as a
											   // fraction of the total: widths of 100 and 300 give
											   // 0.25 and 0.75.
											   var widthTotal = FilePermissionsDiffColumns.Sum(e => e.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 200);

											   foreach (var FilePermissionsDiffColumn in FilePermissionsDiffColumns)
											   {
												   var width = (float)(FilePermissionsDiffColumn.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 200) / widthTotal;
												   columns.RelativeColumn(width);
											   }
										   });

			table.Header(header =>
						{
							foreach (var FilePermissionsDiffColumn in FilePermissionsDiffColumns)
							{
								header
									.Cell()
									.Background(BackgroundColor)
									.Padding(2)
									.Text(FilePermissionsDiffColumn.GetEnumDescription())
									.FontColor(Colors.Grey.Darken3)
									.Bold()
									.FontSize(6);
							}
						});

			foreach (var filePermissionsDiff in filePermissionsDiffs)
			{
				foreach (var filePermissionsDiffColumn in FilePermissionsDiffColumns)
				{
					// An enum value added without a case here throws InvalidEnumArgumentException.
					var cellValue = filePermissionsDiffColumn switch
					{
						FilePermissionsDiffColumnEnum.Difference => filePermissionsDiff.ReasonString,
						FilePermissionsDiffColumnEnum.Account => filePermissionsDiff.AccountName,
						FilePermissionsDiffColumnEnum.Type => filePermissionsDiff.AllowDenyString,
						FilePermissionsDiffColumnEnum.Inherited => BoolTextFormatter.FormatBoolean(filePermissionsDiff.IsInherited),
						FilePermissionsDiffColumnEnum.Access => filePermissionsDiff.BasicPermissionDescription,
						FilePermissionsDiffColumnEnum.Scope => filePermissionsDiff.ScopeString,
						_ => throw new InvalidEnumArgumentException()
					};

					table
						.Cell()
						.Background(Colors.White)
						.Padding(2)
						.Text(cellValue)
						.FontColor(Colors.Grey.Darken3)
						.FontSize(6);
				}
			}
		}

		/// <summary>
		/// Uses the same layout as RenderFileDiffTable, but for overexposed entries: every
		/// FileOverExposedColumnEnum value becomes a column, attribute widths default to 200, and
		/// text is 6-point on white.
		/// </summary>
		private static void RenderFileOverExposedTable(TableDescriptor table, IList<FileOverExposedEntry> overExposedEntries)
		{
			var FileOverExposedColumns = Enum.GetValues<FileOverExposedColumnEnum>().ToList();
			table.ColumnsDefinition(columns =>
			{
				var widthTotal = FileOverExposedColumns.Sum(e => e.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 200);

				foreach (var FileOverExposedColumn in FileOverExposedColumns)
				{
					var width = (float)(FileOverExposedColumn.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 200) / widthTotal;
					columns.RelativeColumn(width);
				}
			});

			table.Header(header =>
			{
				foreach (var FileOverExposedColumn in FileOverExposedColumns)
				{
					header
						.Cell()
						.Background(BackgroundColor)
						.Padding(2)
						.Text(FileOverExposedColumn.GetEnumDescription())
						.FontColor(Colors.Grey.Darken3)
						.Bold()
						.FontSize(6);
				}
			});

			foreach (var overExposedEntry in overExposedEntries)
			{
				foreach (var FileOverExposedColumn in FileOverExposedColumns)
				{

					var cellValue = FileOverExposedColumn switch
					{
						FileOverExposedColumnEnum.Account => overExposedEntry.AccountName,
						FileOverExposedColumnEnum.Threshold => overExposedEntry.ThresholdDescription,
						FileOverExposedColumnEnum.GrantedAccess => overExposedEntry.BasicPermissionDescription,
						FileOverExposedColumnEnum.Type => overExposedEntry.AllowDenyString,
						FileOverExposedColumnEnum.Scope => overExposedEntry.ScopeString,
						FileOverExposedColumnEnum.Inherited => BoolTextFormatter.FormatBoolean(overExposedEntry.IsInherited),
						_ => throw new InvalidEnumArgumentException()
					};

					table
						.Cell()
						.Background(Colors.White)
						.Padding(2)
						.Text(cellValue)
						.FontColor(Colors.Grey.Darken3)
						.FontSize(6);
				}
			}
		}

		/// <summary>
		/// Owner section. For each owner, sorted by name, it adds a heading with the file-type
		/// count and dominant type, then a table of that owner's file types ordered by size,
		/// largest first.
		/// </summary>
		private void RenderOwnerData(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(ownerColumn =>
			{
				ownerColumn
					.Item()
					.Section(GetOwnerReportTitle())
					.Text(GetOwnerReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				ownerColumn
					.Item()
					.PaddingVertical(5);

				var ownerData = GetProject().GetOwnerData();
				// An empty owner list gives a single italic line instead of a table.
				if (ownerData.Count == 0)
				{
					ownerColumn
						.Item()
						.Text(CommonStrings.NoItemsText)
						.Italic();
					return;
				}

				foreach (var myOwnerData in ownerData
							 .OrderBy(o => o.Name))
				{
					if (IsCanceled())
					{
						return;
					}
					// One progress step per owner, taken before that owner's table is described.
					GetProgress().Advance(1);
					// The percentage uses F0, so 66.6 prints as 67%. The CR/LF pairs split the
					// heading into three lines.
					var myOwnerText = $"{myOwnerData.Label}\r\n{OwnerReportColumnEnum.FileTypes.GetEnumDescription()}: {myOwnerData.FileTypeCount}\r\n{OwnerReportColumnEnum.DominantFileType.GetEnumDescription()}: {myOwnerData.DominantFileType} {myOwnerData.DominantFileTypePercentage:F0}%";
					ownerColumn
						.Item()
						.PaddingTop(5)
						.Text(myOwnerText)
						.FontSize(10)
						.Italic()
						.FontColor(SectionTitleColor);

					ownerColumn
						.Item()
						.Table(table =>
						{
							var columnCount = cancellationToken.OwnerReportColumns.Count;
							table.ColumnsDefinition(columns =>
							{
								// Relative widths are each column's ExportColWidth over the total:
								// 120 and 80 give 0.6 and 0.4.
								var widthTotal = cancellationToken.OwnerReportColumns.Sum(e => e.ExportColWidth);

								foreach (var column in cancellationToken.OwnerReportColumns)
								{
									var width = (float)column.ExportColWidth / widthTotal;
									columns.RelativeColumn(width);
								}
							});
							table.Header(header =>
							{
								foreach (var column in cancellationToken.OwnerReportColumns)
								{
									header
										.Cell()
										.Background(TitleColor)
										.Padding(5)
										.Text(column.ColumnDescription)
										.FontColor(Colors.White)
										.Bold();
								}
							});

							var rowCount = 0;
							foreach (var fileTypeData in myOwnerData.FileTypeList.Values.OrderByDescending(o => o.Size))
							{
								rowCount++;
								for (var col = 0; col < columnCount; col++)
								{
									var column = cancellationToken.OwnerReportColumns[col];
									// FileTypes, DominantFileType and Concentration are
									// owner-level figures; in the per-file-type rows they print
									// empty so each row still fills every selected column.
									var cellValue = column.OwnerReportColumnEnumOption switch
									{
										OwnerReportColumnEnum.Name => fileTypeData.ExtLabel,
										OwnerReportColumnEnum.Size => fileTypeData.SizeLabel,
										OwnerReportColumnEnum.Count => fileTypeData.CountLabel,
										OwnerReportColumnEnum.FileTypes or
										OwnerReportColumnEnum.DominantFileType or
										OwnerReportColumnEnum.Concentration => string.Empty,
										_ => throw new InvalidEnumArgumentException()
									};
									table.Cell().Background(rowCount % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2).Text(cellValue);
								}
							}
						});
				}
			});
		}

		/// <summary>
		/// Share permissions section: one table sorted by server, then share name, with the columns
		/// chosen in the options.
		/// </summary>
		private void RenderSharePermissions(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(shareColumn =>
			{
				shareColumn
					.Item()
					.Section(GetShareReportTitle())
					.Text(GetShareReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				shareColumn
					.Item()
					.PaddingVertical(5);

				shareColumn
					.Item()
					.Table(table =>
					{
						var columnCount = cancellationToken.SharePermissionsColumns.Count;
						table.ColumnsDefinition(columns =>
						{
							var widthTotal = cancellationToken.SharePermissionsColumns.Sum(c => c.ExportColWidth);

							foreach (var column in cancellationToken.SharePermissionsColumns)
							{
								var width = (float)column.ExportColWidth / widthTotal;
								columns.RelativeColumn(width);
							}
						});

						table.Header(header =>
						{
							foreach (var column in cancellationToken.SharePermissionsColumns)
							{
								header.Cell().Background(TitleColor).Padding(5).Text(column.ColumnDescription).FontColor(Colors.White).Bold();
							}
						});

						// recordsFound records whether any row was written. A cancellation before
						// the first row leaves it false, so the empty-table message is shown.
						var recordsFound = false;
						var rowIndex = 0;
						foreach (var sharePermissionsData in GetProject().ShareSecurityEntries
									 .OrderBy(p => p.Server)
									 .ThenBy(p => p.Name))
						{
							if (IsCanceled())
							{
								break;
							}
							// One progress step per share entry.
							GetProgress().Advance(1);
							recordsFound = true;
							rowIndex++;
							for (var col = 0; col < columnCount; col++)
							{
								var column = cancellationToken.SharePermissionsColumns[col];
								var cellValue = column.SharePermissionsColumnOption switch
								{
									SharePermissionsColumnEnum.Computer => sharePermissionsData.Server,
									SharePermissionsColumnEnum.Name => sharePermissionsData.Name,
									SharePermissionsColumnEnum.Principal => sharePermissionsData.Principal,
									SharePermissionsColumnEnum.Rights => sharePermissionsData.RightsString,
									SharePermissionsColumnEnum.Access => sharePermissionsData.AccessString,
									SharePermissionsColumnEnum.Owner => sharePermissionsData.Owner,
									SharePermissionsColumnEnum.Path => sharePermissionsData.FolderPath,
									SharePermissionsColumnEnum.Sid => sharePermissionsData.SidString,
									SharePermissionsColumnEnum.AccountType => sharePermissionsData.PrincipalTypeString,
									SharePermissionsColumnEnum.Inheritance => sharePermissionsData.InheritanceString,
									_ => throw new InvalidEnumArgumentException()
								};
								table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2).Text(cellValue);
							}
						}
						if (!recordsFound)
						{
							table.Cell().ColumnSpan((uint)columnCount).Padding(10).Text(CommonStrings.NoItemsText).Italic();
						}
					});
			});
		}

		/// <summary>
		/// Principals section: an overview table of the displayed principals, then a detail block
		/// for each one, both filtered by the empty-group setting. Each principal advances progress
		/// twice, once in each pass.
		/// </summary>
		private void RenderPrincipalReports(ColumnDescriptor column, ExportOptions cancellationToken)
		{
			column.Item().Column(principalsColumn =>
			{
				principalsColumn.Item()
					.Section(GetPrincipalsReportTitle())
					.Text(GetPrincipalsReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				principalsColumn.Item().PaddingVertical(5);

				// Get the principals to display
				var principalsToDisplay = ReportQueries.GetPrincipalsFromCollaborators().ToList();

				// With no principals, neither the overview nor any detail block is drawn.
				if (principalsToDisplay.Count == 0)
				{
					principalsColumn.Item().Text(CommonStrings.NoItemsText).Italic();
					return;
				}

				// Render overview table
				RenderPrincipalOverviewTable(principalsColumn, principalsToDisplay, cancellationToken);

				// Render detailed sections for each principal
				foreach (var principal in principalsToDisplay)
				{
					if (IsCanceled())
					{
						return;
					}
					GetProgress().Advance(1);
					// Principals that fail the empty-group filter still take a progress step but
					// get no detail block.
					if (ReportQueries.ShouldIncludeForEmptyGroupSetting(principal, cancellationToken.IncludeEmptyGroups))
					{
						RenderPrincipalDetailSection(principalsColumn, principal, cancellationToken);
					}
				}
			});
		}

		/// <summary>
		/// The header set depends on IncludePrincipalDetails, and the row builder is picked by the
		/// same flag, so row values line up with the headers.
		/// </summary>
		private void RenderPrincipalOverviewTable(ColumnDescriptor column, IList<SecurityPrincipalDetails> principals, ExportOptions cancellationToken)
		{
			column.Item()
				.PaddingTop(5)
				.Text(ExportStrings.AllPrincipalsHeader)
				.FontSize(10)
				.Italic()
				.FontColor(SectionTitleColor);

			column
				.Item()
				.Table(table =>
				{
					var columnHeaders = cancellationToken.IncludePrincipalDetails
						? ReportQueries.GetPrincipalOverviewColumnHeadersWithDetails()
						: ReportQueries.GetPrincipalOverviewColumnHeadersBasic();

					table.ColumnsDefinition(columns =>
					{
						for (var i = 0; i < columnHeaders.Length; i++)
						{
							columns.RelativeColumn(1);
						}
					});

					table.Header(header =>
					{
						foreach (var header_text in columnHeaders)
						{
							header.Cell().Background(TitleColor).Padding(5).Text(header_text).FontColor(Colors.White).Bold();
						}
					});

					// rowIndex counts only principals that pass the filter, so the stripes keep
					// alternating across skipped ones.
					var rowIndex = 0;
					foreach (var principal in principals)
					{
						if (IsCanceled())
						{
							break;
						}
						GetProgress().Advance(1);
						if (ReportQueries.ShouldIncludeForEmptyGroupSetting(principal, cancellationToken.IncludeEmptyGroups))
						{
							rowIndex++;
							var rowData = cancellationToken.IncludePrincipalDetails
								? ReportQueries.GetPrincipalOverviewRowWithDetails(principal, cancellationToken.IncludeNestedMemberData)
								: ReportQueries.GetPrincipalOverviewRowBasic(principal, cancellationToken.IncludeNestedMemberData);

							// Add cells for each header column
							foreach (var cellData in rowData)
							{
								var cell = table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2);
								cell.Text(cellData);
							}
						}
					}
				});
		}

		/// <summary>
		/// The heading is the account name plus a suffix built from the member count, which
		/// includes nested members when that option is on. The subsections follow in a fixed order,
		/// each gated by its option and by the principal's own data.
		/// </summary>
		private void RenderPrincipalDetailSection(ColumnDescriptor column, SecurityPrincipalDetails principal, ExportOptions cancellationToken)
		{
			// Main heading
			var memberCount = ReportQueries.GetMemberCount(principal, cancellationToken.IncludeNestedMemberData);
			var memberCountSuffix = ReportQueries.FormatMemberCountSuffix(principal, memberCount);
			
			column.Item()
				.PaddingTop(5)
				.Text(principal.AccountName + memberCountSuffix)
				.FontSize(10)
				.Italic()
				.FontColor(SectionTitleColor);

			// Group Members (if group and has members)
			if (cancellationToken.IncludeGroupMembers && principal.IsGroup && principal.HasGroupMembers)
			{
				RenderGroupMembers(column, principal, cancellationToken.IncludeNestedMemberData);
			}

			// Member Of (if has memberships)
			if (cancellationToken.IncludeMemberOf && principal.HasMemberOf)
			{
				RenderMemberOf(column, principal);
			}

			// Statistics (if available)
			if (cancellationToken.IncludePrincipalStatistics)
			{
				RenderPrincipalStatistics(column, principal);
			}
		}

		/// <summary>
		/// Members table with one equal-width column per header and rows from
		/// GetUniqueGroupMembers; when none are returned, a spanning italic cell says so.
		/// </summary>
		private void RenderGroupMembers(ColumnDescriptor column, SecurityPrincipalDetails principal, bool includeNestedMemberData)
		{
			column.Item()
				.PaddingTop(3)
				.Text(ExportStrings.MembersHeader)
				.FontSize(8)
				.SemiBold()
				.FontColor(SectionTitleColor);

			column.Item()
				.Table(table =>
				{
					var memberHeadings = ReportQueries.GetMemberColumnHeaders();

					table.ColumnsDefinition(columns =>
					{
						for (var i = 0; i < memberHeadings.Length; i++)
						{
							columns.RelativeColumn(1);
						}
					});

					table.Header(header =>
					{
						foreach (var heading in memberHeadings)
						{
							header.Cell()
								.Background(TitleColor)
								.Padding(5)
								.Text(heading)
								.FontColor(Colors.White)
								.Bold();
						}
					});

					// Whether nested members are included follows the option passed down from
					// RenderPrincipalDetailSection.
					var members = ReportQueries.GetUniqueGroupMembers(principal, includeNestedMemberData);

					var rowIndex = 0;
					var membersFound = false;
					foreach (var member in members)
					{
						if (IsCanceled())
						{
							break;
						}
						membersFound = true;
						rowIndex++;
						var rowData = ReportQueries.GetMemberColumnValues(member);

						foreach (var cellData in rowData)
						{
							table.Cell()
								.Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent)
								.Padding(2)
								.Text(cellData);
						}
					}
					if (!membersFound)
					{
						table.Cell().ColumnSpan((uint)memberHeadings.Length).Padding(10).Text(CommonStrings.NoItemsText).Italic();
					}
				});
		}

		/// <summary>
		/// Member-of table sorted by account name. Unlike the members table it has no empty
		/// message; the caller calls it only when HasMemberOf is true.
		/// </summary>
		private void RenderMemberOf(ColumnDescriptor column, SecurityPrincipalDetails principal)
		{
			column.Item()
				.PaddingTop(3)
				.Text(ExportStrings.MemberOfHeader)
				.FontSize(8)
				.SemiBold()
				.FontColor(SectionTitleColor);

			column.Item()
				.Table(table =>
				{
					var memberOfHeadings = ReportQueries.GetMemberOfColumnHeaders();

					table.ColumnsDefinition(columns =>
					{
						for (var i = 0; i < memberOfHeadings.Length; i++)
						{
							columns.RelativeColumn(1);
						}
					});

					table.Header(header =>
					{
						foreach (var heading in memberOfHeadings)
						{
							header.Cell()
								.Background(TitleColor)
								.Padding(5)
								.Text(heading)
								.FontColor(Colors.White)
								.Bold();
						}
					});

					var sortedMembers = principal.MemberOf
						.OrderBy(p => p.AccountName);

					var rowIndex = 0;
					foreach (var member in sortedMembers)
					{
						if (IsCanceled())
						{
							// return leaves only this table lambda, so cancellation ends the rows
							// while the rest of the detail section still runs its own checks.
							return;
						}
						rowIndex++;
						var rowData = ReportQueries.GetMemberOfColumnValues(member);

						foreach (var cellData in rowData)
						{
							table.Cell()
								.Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent)
								.Padding(2)
								.Text(cellData);
						}
					}
				});
		}

		/// <summary>
		/// Skips the whole block, heading included, when there are no statistics. Otherwise it
		/// draws two columns at 3:1, description and count, with the count formatted for the
		/// current culture.
		/// </summary>
		private void RenderPrincipalStatistics(ColumnDescriptor column, SecurityPrincipalDetails principal)
		{
			// The list is materialized once, so the emptiness check and the row loop read the same
			// items.
			var stats = ReportQueries.GetPrincipalStatistics(principal).ToList();
			if (stats.Count == 0) return;

			column.Item()
				.PaddingTop(3)
				.Text(ExportStrings.StatisticsLabel)
				.FontSize(8)
				.SemiBold()
				.FontColor(SectionTitleColor);

			column.Item()
				.Table(table =>
				{
					// The column definition has exactly two columns, so this header list is
					// expected to hold two entries.
					var headers = ReportQueries.GetPrincipalStatisticsColumnHeaders();

					table.ColumnsDefinition(columns =>
					{
						columns.RelativeColumn(3);
						columns.RelativeColumn(1);
					});

					table.Header(header =>
					{
						foreach (var heading in headers)
						{
							header.Cell()
								.Background(TitleColor)
								.Padding(5)
								.Text(heading)
								.FontColor(Colors.White)
								.Bold();
						}
					});

					var rowIndex = 0;
					foreach (var stat in stats)
					{
						rowIndex++;
						var backgroundColor = rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
						
						table.Cell()
							.Background(backgroundColor)
							.Padding(2)
							.Text(stat.Description);
						table.Cell()
							.Background(backgroundColor)
							.Padding(2)
							.Text(stat.Count.ToString(CultureInfo.CurrentCulture));
					}
				});
		}

		/// <summary>
		/// Event log section: every log entry, sorted by time, in a four-column table.
		/// </summary>
		private void RenderEventLogViewer(ColumnDescriptor column)
		{
			column.Item().Column(eventLogColumn =>
			{
				eventLogColumn.Item()
					.Section(GetEventLogReportTitle())
					.Text(GetEventLogReportTitle())
					.FontSize(15)
					.Bold()
					.FontColor(SectionTitleColor);
				eventLogColumn.Item().PaddingVertical(5);

				eventLogColumn.Item()
					.Table(table =>
					{
						table.ColumnsDefinition(columns =>
						{
							// The relative widths add up to 850: date about 18%, severity 12%,
							// message 41% and path 29%.
							columns.RelativeColumn(150); // DateTime
							columns.RelativeColumn(100); // Severity
							columns.RelativeColumn(350); // Message
							columns.RelativeColumn(250); // Related Path
						});

						table.Header(header =>
						{
							header.Cell().Background(TitleColor).Padding(5).Text(ExportStrings.EventLogDateHeader).FontColor(Colors.White).Bold();
							header.Cell().Background(TitleColor).Padding(5).Text(ExportStrings.EventLogSeverityHeader).FontColor(Colors.White).Bold();
							header.Cell().Background(TitleColor).Padding(5).Text(ExportStrings.EventLogMessageHeader).FontColor(Colors.White).Bold();
							header.Cell().Background(TitleColor).Padding(5).Text(ExportStrings.EventLogPathHeader).FontColor(Colors.White).Bold();
						});

						var myRecordFound = false;
						var rowIndex = 0;
						foreach (var entry in Logger.Instance.LogEntries.OrderBy(op => op.DateTime))
						{
							if (IsCanceled())
							{
								break;
							}
							GetProgress().Advance(1);
							myRecordFound = true;
							rowIndex++;
							var rowColor = rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
							// "g" is the current culture's general short date and time pattern.
							table.Cell().Background(rowColor).Text(entry.DateTime.ToString("g"));
							table.Cell().Background(rowColor).Text(entry.SeverityString);
							table.Cell().Background(rowColor).Text(entry.Message);
							table.Cell().Background(rowColor).Text(entry.RelatedPath);
						}
						if (!myRecordFound)
						{
							// The message cell spans all four columns.
							table.Cell().ColumnSpan(4).Padding(10).Text(CommonStrings.NoItemsText).Italic();
						}
					});
			});
		}

		/// <summary>
		/// Defines the column widths and header for a folder permissions table. Every chunk calls
		/// this on its own table, so the header appears at the top of each chunk. Widths are each
		/// selected column's ExportColWidth over their sum: 300, 100 and 100 give 0.6, 0.2 and 0.2.
		/// </summary>
		private static void AddTableHeader(TableDescriptor table, ExportOptions cancellationToken)
		{
			table.ColumnsDefinition(columns =>
			{
				var widthTotal = cancellationToken.FolderPermissionsColumns.Sum(c => c.ExportColWidth);

				foreach (var column in cancellationToken.FolderPermissionsColumns)
				{
					var width = (float)column.ExportColWidth / widthTotal;
					columns.RelativeColumn(width);
				}
			});

			table.Header(header =>
			{
				foreach (var column in cancellationToken.FolderPermissionsColumns)
				{
					header.Cell()
						.Background(TitleColor)
						.Padding(5)
						.Text(column.ColumnDescription)
						.FontColor(Colors.White)
						.Bold();
				}
			});
		}

		/// <summary>
		/// Works like AddTableHeader, but for the selected file permission columns; each file chunk
		/// calls it so every chunk gets its own header.
		/// </summary>
		private static void AddFileTableHeader(TableDescriptor table, ExportOptions cancellationToken)
		{
			table.ColumnsDefinition(columns =>
			{
				var widthTotal = cancellationToken.FilePermissionsColumns.Sum(c => c.ExportColWidth);

				foreach (var column in cancellationToken.FilePermissionsColumns)
				{
					var width = (float)column.ExportColWidth / widthTotal;
					columns.RelativeColumn(width);
				}
			});

			table.Header(header =>
			{
				foreach (var column in cancellationToken.FilePermissionsColumns)
				{
					header.Cell()
						.Background(TitleColor)
						.Padding(5)
						.Text(column.ColumnDescription)
						.FontColor(Colors.White)
						.Bold();
				}
			});
		}
	}
}
