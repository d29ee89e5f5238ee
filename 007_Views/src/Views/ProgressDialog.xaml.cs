/*
 * Runs the view model's DoWorkAsync when the window loads, then closes with DialogResult true on
 * success or false after showing the exception. The cancel button asks for confirmation before
 * signalling the token passed to the work, and closing by other means is refused until a result is
 * set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MidaRo.FrontEnd.Common;

namespace Views
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public sealed partial class ProgressDialog : Window
	{
		private CancellationTokenSource cancellationTokenSource;

		public ProgressViewModel GetViewModel() => DataContext as ProgressViewModel;

		public ProgressDialog(ProgressViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(AppStrings.DialogWindowProgressCancelMsg, AppStrings.DialogWindowProgressCancelTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// The token source is created in OnLoaded, so this relies on the window having
				// loaded first.
				cancellationTokenSource.Cancel();
				CancelButton.IsEnabled = false;
			}
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!base.DialogResult.HasValue)
			{
				e.Cancel = true;
			}
		}

		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			cancellationTokenSource = new CancellationTokenSource();
			try
			{
				await GetViewModel().DoWorkAsync(cancellationTokenSource.Token);
				DialogResult = true;
			}
			catch (Exception exception)
			{
				DialogService.GetInstance().ShowExceptionMessage(exception);
				DialogResult = false;
			}
			finally
			{
				Close();
			}
		}
	}
}
