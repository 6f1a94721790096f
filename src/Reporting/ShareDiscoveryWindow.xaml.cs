/*
 * Dialog window that drives share discovery through a ShareViewModel set as its DataContext. Its
 * button handlers forward to the view model and show any exception in an ErrorDialog instead of
 * letting it escape. Refresh starts an asynchronous discovery with a fresh
 * CancellationTokenSource, and the cancel hyperlink cancels that source. Both raise a change
 * notification for IsNotCancellationRequested so that bindings update. Closing is refused while
 * the view model reports discovery in progress. OK sets DialogResult, after which a caller can
 * read the selected paths through GetSharePaths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using PermissionsReporter.Core.Extensions;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Reporting
{
	public sealed partial class ShareDiscoveryWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Replaced on each refresh, so cancelling and IsNotCancellationRequested always refer to
		/// the latest discovery run.
		/// </summary>
		private CancellationTokenSource mCancellationTokenSource = new CancellationTokenSource();

		public ShareDiscoveryWindow( string folderPath = null )
		{
			InitializeComponent();

			DataContext = new ShareViewModel( folderPath );
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Derived from the token source and raises no notification of its own; the handlers that
		/// change the source call OnPropertyChanged for it.
		/// </summary>
		public bool IsNotCancellationRequested => !( mCancellationTokenSource.IsCancellationRequested );

		#endregion

		private ShareViewModel GetViewModel()
		{
			// The cast throws if DataContext is replaced by anything other than a ShareViewModel.
			return (ShareViewModel)DataContext;
		}

		public IEnumerable<string> GetSharePaths()
		{
			try
			{
				return GetViewModel().GetSharePaths();
			}
			catch ( Exception ex )
			{
				ErrorDialog.Show( ex.Message, this );
				// After showing the error, the caller receives an empty sequence instead of an
				// exception.
				return Enumerable.Empty<string>();
			}
		}

		private void Window_Closing( object sender, CancelEventArgs e )
		{
			// Setting e.Cancel keeps the window open, which also blocks OK from closing it while
			// discovery runs.
			if ( GetViewModel().IsDiscoveringShares )
			{
				ErrorDialog.Show( "Share discovery is still running.", this );
				e.Cancel = true;
			}
		}

		private void OkButton_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult closes a window opened with ShowDialog and passes through
			// Window_Closing first.
			DialogResult = true;
		}

		private void HelpButton_Click( object sender, RoutedEventArgs e )
		{
			HelpLauncher.ShowHelp( "HelpTopic" );
		}

		private void RunButton_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				GetViewModel().Run();
			}
			catch ( Exception ex )
			{
				ErrorDialog.Show( ExceptionExtensions.GetFullMessage( ex ), this );
			}
		}

		private void CopyButton_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				GetViewModel().CopyToClipboard();
			}
			catch ( Exception ex )
			{
				ErrorDialog.Show( ex.Message, this );
			}
		}

		private void SaveButton_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				GetViewModel().Save();
			}
			catch ( Exception ex )
			{
				ErrorDialog.Show( ex.Message, this );
			}
		}

		private void CancelHyperlink_Click( object sender, RoutedEventArgs e )
		{
			mCancellationTokenSource.Cancel();
			OnPropertyChanged( nameof( IsNotCancellationRequested ) );
		}

		private void FolderContextMenu_ItemClick( object sender, RadRoutedEventArgs e )
		{
			if ( e.OriginalSource is RadMenuItem item )
			{
				// The path is the string form of the clicked item's DataContext, and an empty
				// result leaves FolderPath unchanged.
				string path = item.DataContext.ToString();

				if ( !String.IsNullOrEmpty( path ) )
				{
					GetViewModel().FolderPath = path;
				}
			}
		}

		private async void RefreshButton_Click( object sender, RoutedEventArgs e )
		{
			// A new source is created before awaiting, so the cancel hyperlink targets this run
			// and IsNotCancellationRequested becomes true again.
			mCancellationTokenSource = new CancellationTokenSource();
			OnPropertyChanged( nameof( IsNotCancellationRequested ) );

			try
			{
				await GetViewModel().DiscoverSharesAsync( mCancellationTokenSource.Token );
			}
			catch ( Exception ex )
			{
				// Cancellation is the expected result of the cancel hyperlink, so it ends quietly,
				// and only other failures are shown.
				if ( !( ex is OperationCanceledException ) )
				{
					ErrorDialog.Show( ExceptionExtensions.GetFullMessage( ex ), this );
				}
			}
		}
	}
}
