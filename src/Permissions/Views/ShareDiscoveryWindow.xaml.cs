/*
 * Runs share discovery from its view model and lets the user cancel it. Each discovery run gets a
 * new CancellationTokenSource, and IsNotCancellationRequested is re-announced so bindings follow
 * the current run. Closing is blocked while discovery runs. Errors from the view model are shown
 * as dialogs instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using PermissionsReporter.Core.Extensions;
using Telerik.Windows;
using Telerik.Windows.Controls;
using AppResources = PermissionsReporter.Properties.Resources;

namespace Permissions.Views
{
	/// <summary>
	///     Interaction logic for ShareDiscoveryWindow.xaml
	/// </summary>
	public sealed partial class ShareDiscoveryWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Created up front so IsNotCancellationRequested is true before the first discovery
		/// starts.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new();

		public ShareDiscoveryWindow(string? initialRemoteShare = null)
		{
			InitializeComponent();
			DataContext = new ShareDiscoveryViewModel(initialRemoteShare);
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public bool IsNotCancellationRequested => !_cancellationTokenSource.IsCancellationRequested;

		private ShareDiscoveryViewModel ViewModel => (ShareDiscoveryViewModel)DataContext;


		private void UIElement_OnLoaded(object sender, RoutedEventArgs e)
		{
		}

		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void OnAboutClick(object sender, RoutedEventArgs e)
		{
			HelpLauncher.OpenWebpage(AppResources.ReadMoreAboutDiscoveringPath);
		}

		private async void OnDiscoverRootClick(object sender, RoutedEventArgs e)
		{
			_cancellationTokenSource = new CancellationTokenSource();
			// The source has just been replaced, so bindings must re-read the property to see a
			// fresh, uncancelled token.
			OnPropertyChanged(nameof(IsNotCancellationRequested));

			try
			{
				var task = ViewModel.GetShareComputersAsync(_cancellationTokenSource.Token);
				await task;
			}
			catch (Exception ex)
			{
				// Cancellation is the expected result of OnCancelDiscoveryClick and is not
				// reported; any other error is shown with its full message.
				if (ex is not OperationCanceledException)
				{
					Dialogs2.ShowError(ex.GetFullMessage(), this);
				}
			}
		}

		public IEnumerable<string> GetShares()
		{
			try
			{
				return ViewModel.GetSelectedServersData();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.Message, this);
				// On failure the caller gets an empty sequence instead of an exception.
				return [];
			}
		}

		private void OnClosing(object? sender, CancelEventArgs e)
		{
			if (ViewModel.IsDiscoveringShares)
			{
				Dialogs2.ShowError(AppResources.CloseWhileSharesAreBeingDiscovered, this);
				e.Cancel = true;
			}
		}

		private void OnSelectDirectoriesClick(object sender, RoutedEventArgs e)
		{
			try
			{
				ViewModel.SelectDirectories();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.Message, this);
			}
		}

		private void UIElement_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				ViewModel.SelectDnsFolderPath();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.GetFullMessage(), this);
			}
		}

		private void OnRemoveDiscoveredFolderItemClick(object sender, RadRoutedEventArgs e)
		{
			if (e.OriginalSource is RadMenuItem menuItem)
			{
				// The clicked item's DataContext text becomes the folder path; null or empty text
				// leaves the path as it was.
				var pathToCopy = menuItem.DataContext.ToString();

				if (!string.IsNullOrEmpty(pathToCopy))
				{
					ViewModel.FolderPath = pathToCopy;
				}
			}
		}

		private void OnPasteClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				ViewModel.PasteFolderPath();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.Message, this);
			}
		}

		private void OnCancelDiscoveryClick(object sender, RoutedEventArgs e)
		{
			// This only cancels the current run's token. Whether discovery actually stops depends
			// on the view model observing it.
			_cancellationTokenSource.Cancel();
			OnPropertyChanged(nameof(IsNotCancellationRequested));
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
