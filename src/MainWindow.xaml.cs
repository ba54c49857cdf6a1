/*
 * Code-behind for the update window. It binds a new UpdateInfo as the DataContext and lets the
 * user pick an S-record file. On confirmation it runs FlashUpdater.PerformUpdate on a
 * BackgroundWorker while the updating flag is set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace MelveRen {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow:Window {
		const string home_page = "http://www.vendor.example";

		public MainWindow() {
			InitializeComponent();
			setUpMessagePassing();
		}

		void setUpMessagePassing() {
			updateInfo = new UpdateInfo();
			DataContext = updateInfo;
			// Preselects the first port only when the combo box already holds items; otherwise
			// comPort stays empty.
			if(ComPortCombo.Items.IsEmpty == false) {
				updateInfo.comPort = (string)ComPortCombo.Items[0];
			}
		}

		private void NavigateWebSite(object sender,RequestNavigateEventArgs e) {
			LaunchWebPage(home_page);
		}

		/// <summary>
		/// Starts a process with the URL as its file name, and returns false instead of throwing
		/// when that start fails.
		/// </summary>
		public bool LaunchWebPage(string url) {
			bool success;
			Process p = new Process();
			p.StartInfo.FileName = url;
			try {
				p.Start();
				success = true;
			}
			catch {
				success = false;
			}
			return success;
		}

		private void StartButtonClick(object sender, RoutedEventArgs e) {
			var result = MessageBox.Show("Once the update begins it cannot be interrupted.\nAre you sure you wish to continue?","Confirmation",MessageBoxButton.YesNoCancel,MessageBoxImage.Warning);
			// Only Yes starts the update; No and Cancel leave everything unchanged.
			if(result == MessageBoxResult.Yes) {
				// Perform updates
				updateInfo.updating = true;
				flashUpdater = new FlashUpdater(updateInfo);
				backgroundProgrammer = new BackgroundWorker();
				// Result is set only when PerformUpdate returns normally. The completed handler
				// treats a non-null Result as success, so a caught exception shows just the error
				// box.
				backgroundProgrammer.DoWork += (s, args) => {
					try {
						flashUpdater.PerformUpdate();
						args.Result = true;
					}
					catch(Exception ex) {
						MessageBox.Show(ex.Message, "Programming Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				};
				backgroundProgrammer.RunWorkerCompleted += (s, args) => {
					updateInfo.updating = false;
					if(args.Result != null) {
						MessageBox.Show("Programming Completed","Flash Updated",MessageBoxButton.OK,MessageBoxImage.Information);
					}
				};
				backgroundProgrammer.RunWorkerAsync();
					
				
			}
		}

		private void StopButtonClick(object sender, RoutedEventArgs e) {
			updateInfo.updating = false;
		}

		private FlashUpdater flashUpdater {
			get;
			set;
		}

		private BackgroundWorker backgroundProgrammer {
			get;
			set;
		}

		private UpdateInfo updateInfo {
			get;
			set;
		}

		private void BrowseButtonClick(object sender, RoutedEventArgs e) {
			var openMainApplicationDialog = new OpenFileDialog() { DefaultExt = ".ABS",
				Filter = "S-Record (.ABS)|*.ABS",
				InitialDirectory = updateInfo.updateFile
			};
			var result = openMainApplicationDialog.ShowDialog();
			// ShowDialog returns a nullable bool, so cancelling or closing the dialog leaves
			// updateFile unchanged.
			if(result == true) {
				updateInfo.updateFile = openMainApplicationDialog.FileName;
			}
		}
	}
}
