/*
 * Copies the report data (root folders, groups, errors and changes) into private lists at
 * construction and hands it to a format-specific writer on Export. Export picks the writer from
 * the ExportFileFormat, builds an ExportContext holding the data, target path and option flags,
 * and calls WriteReport. The writer stays in a field so that CancelExport and IsExportRunning act
 * on the most recent export. The static helpers ask the user for a target file and map an
 * extension string to a format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using PermissionsReporter.CoreStd.Utility;

namespace Reporting;

public sealed class ReportExporter
{
	private readonly List<FolderNode> mChanges;
	private readonly List<FileColumn> mGroups;
	private readonly List<InheritanceItem> mReportErrors;
	private readonly List<FolderColumn> mSelectedRootItems;
	private ExportWriter mExporter;

	/// <summary>
	/// Each sequence is enumerated once into a new list, so later additions to or removals from the
	/// caller's collections do not change what is exported.
	/// </summary>
	public ReportExporter( IEnumerable<FolderColumn> root, IEnumerable<FileColumn> groups, IEnumerable<InheritanceItem> errors,
						   IEnumerable<FolderNode> changes )
	{
		mGroups = new List<FileColumn>( groups );
		mSelectedRootItems = new List<FolderColumn>( root );
		mChanges = new List<FolderNode>( changes );
		mReportErrors = new List<InheritanceItem>( errors );
	}

	public void CancelExport()
	{
		// Does nothing when Export has never created a writer.
		mExporter?.Cancel( true );
	}

	public bool IsExportRunning()
	{
		return mExporter != null && mExporter.IsRunning( );
	}

	public void Export( string path, ExportFileFormat format, bool includeErrors, bool includeInheritedPermissions,
						bool includeFolderOwners, bool includeMembersOfSelectedGroupsOnly, bool includePermissionCounts,
						bool includeGroupInformation,
						HtmlReportExporter.HTMLExportMode htmlExportMode, bool includePermissionsMatrix, bool includePermissionSummary, bool hideEmptyFolders,
						bool onlyExportNonPropagatedAccessControlEntries )
	{
		// A path without an extension, such as "report", does nothing: no writer is created and
		// mExporter keeps its previous value.
		if ( !String.IsNullOrEmpty( Path.GetExtension( path ) ) )
		{
			switch ( format )
			{
				case ExportFileFormat.Xml:
					mExporter = new XmlExporter( );
					break;
				case ExportFileFormat.Html:
					var htmlExporter = new HtmlReportExporter( );
					htmlExporter.SetExportMode( htmlExportMode );
					mExporter = htmlExporter;
					break;
				case ExportFileFormat.Csv:
					mExporter = new CsvExporter( );
					break;
				case ExportFileFormat.Excel:
					mExporter = new ExcelExporter( );
					break;
				case ExportFileFormat.Pdf:
					mExporter = new PdfExporter( );
					break;
				// Unknown or any undefined value throws here, before an ExportContext is built or
				// anything is written.
				default:
					throw new InvalidEnumArgumentException( );
			}

			var args = new ExportContext( mSelectedRootItems, mGroups, mReportErrors, mChanges, path, includeErrors,
										  includeInheritedPermissions, includeFolderOwners, includePermissionCounts, includeGroupInformation,
										  includePermissionsMatrix, includeMembersOfSelectedGroupsOnly, includePermissionSummary,
										  hideEmptyFolders, onlyExportNonPropagatedAccessControlEntries );

			mExporter.WriteReport( args );
		}
	}

	/// <summary>
	///     Opens a file selection dialog to select target file of export
	/// </summary>
	public static string PromptForExportPath( ExportFileFormat format )
	{
		// Unknown maps to a null filter, so the method returns null without showing a dialog.
		string filter = format switch
						{
							ExportFileFormat.Xml => GlobalStrings.XmlFileFilter,
							ExportFileFormat.Html => GlobalStrings.HtmlFileFilter,
							ExportFileFormat.Csv => GlobalStrings.CsvFileFilter,
							ExportFileFormat.Excel => GlobalStrings.ExcelFileFilter,
							ExportFileFormat.Pdf => GlobalStrings.PdfFileFilter,
							_ => null
						};

		if ( !String.IsNullOrEmpty( filter ) )
		{
			var dlg = new SaveFileDialog
				      {
					      FileName = "PermissionsReport",
					      Filter = filter
				      };

			// ShowDialog returns a nullable bool; only an explicit true counts, and a cancelled or
			// closed dialog leads to the null return.
			if ( dlg.ShowDialog( ) == true )
			{
				if ( !String.IsNullOrEmpty( dlg.FileName ) )
				{
					return dlg.FileName;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The whole string is compared case-insensitively with a bare extension, so "HTML" gives Html
	/// while ".html" or "report.html" gives Unknown; a null argument throws on ToLowerInvariant.
	/// </summary>
	public static ExportFileFormat ParseFormat( string filename )
	{
		var format = filename.ToLowerInvariant( ) switch
					 {
						 "htm" => ExportFileFormat.Html,
						 "html" => ExportFileFormat.Html,
						 "csv" => ExportFileFormat.Csv,
						 "xlsx" => ExportFileFormat.Excel,
						 "xml" => ExportFileFormat.Xml,
						 "pdf" => ExportFileFormat.Pdf,
						 _ => ExportFileFormat.Unknown
					 };

		return format;
	}

	#region ExportFileFormat enum

	/// <summary>
	/// Unknown is listed first, so the default value of this enum is Unknown.
	/// </summary>
	public enum ExportFileFormat
	{
		Unknown,
		Xml,
		Html,
		Csv,
		Excel,
		Pdf
	}

	#endregion
}
