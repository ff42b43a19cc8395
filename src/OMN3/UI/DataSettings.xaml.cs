/*
 * Drives a settings page for choosing where map data is moved. It turns the platform's storage
 * directories into picker entries with matching target folders, and swaps table sections between a
 * fixed drive target and a custom path that must pass a test. The chosen folder is written to the
 * shared copy view model's DestinationDirectory. The move button is enabled only while that
 * model's CopyCommand can run and the current path is accepted, and each handler that changes
 * acceptance re-raises CanExecuteChanged so the button follows. On iOS and macOS the storage, path
 * and move sections are removed.
 */
using OMN3.Converters;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace OMN3.UI
{
	[XamlCompilation (XamlCompilationOptions.Compile)]

	public partial class DataSettings : ContentPage
	{
		/// <summary>
		/// Picker labels. Every list built here ends with "Custom", and removals never reach that
		/// last entry.
		/// </summary>
		private List<string> _driveNames;
		/// <summary>
		/// Target folders for the named drives, aligned by index with _driveNames. Custom has no
		/// entry here.
		/// </summary>
		private List<string> _validDirs;
		/// <summary>
		/// Whether the current target path is accepted. It is false while a custom path is
		/// untested, which keeps the move button disabled.
		/// </summary>
		bool _pathTested = true;

		public DataSettings ()
		{
			InitializeComponent ();


			// The move button needs both a runnable command and an accepted path. When the command
			// cannot run, the shown target is cleared.
			App.SharedApp.CopyFilesVM.CopyCommand.CanExecuteChanged += (sender, e) =>
			{
				BtnMoveMaps.IsEnabled = App.SharedApp.CopyFilesVM.CopyCommand.CanExecute (null) && _pathTested;
				if (!App.SharedApp.CopyFilesVM.CopyCommand.CanExecute (null))
					LblTargetPath.Text = "";
			};
			// Raised once so the handler above sets the button's starting state.
			App.SharedApp.CopyFilesVM.CopyCommand.RaiseCanExecuteChanged ();

			UpdateTable ();

			if (Device.RuntimePlatform.Equals ("iOS") || Device.RuntimePlatform.Equals ("macOS"))
			{
				TableView.Children.Remove (StorageSection);
				TableView.Children.Remove (CustomPathSection);
				TableView.Children.Remove (StkTarget);
				TableView.Children.Remove (BtnTestPath);
				TableView.Children.Remove (TargetLocationSection);
				TableView.Children.Remove (MoveMapsSection);
				TableView.Children.Remove (SearchSection);
			}
			BindingContext = this;
			List<string> _storageDirectories = App.getStorageDirectories ();

			_driveNames = new List<string> { "Custom" };


			// One to three storage directories get that many named drives plus Custom. Any other
			// count leaves only Custom.
			switch (_storageDirectories.Count)
			{
				case 1:
					_driveNames = new List<string> { "Internal", "Custom" };
					break;

				case 2:
					_driveNames = new List<string> { "Internal", "External", "Custom" };
					break;
				case 3:
					_driveNames = new List<string> { "Internal", "External", "SD Card", "Custom" };
					break;
			}

			_validDirs = new List<string> ();
			// Only the text after the last "/" of each setting is kept, so "/x/y/Maps" gives
			// "Maps". With no "/", LastIndexOf gives -1 and the whole string is kept.
			string parentDir = Startup.ServiceProvider.GetService<omn3Functions.Shared.Suppot.Interfaces.IAppSettings> ().ParentDirectory.Substring (Startup.ServiceProvider.GetService<omn3Functions.Shared.Suppot.Interfaces.IAppSettings> ().ParentDirectory.LastIndexOf ("/") + 1);
			string omn3DirName = Startup.ServiceProvider.GetService<omn3Functions.Shared.Suppot.Interfaces.IAppSettings> ().OMN3LocalData.Substring (Startup.ServiceProvider.GetService<omn3Functions.Shared.Suppot.Interfaces.IAppSettings> ().OMN3LocalData.LastIndexOf ("/") + 1);
			// True only when each storage directory has its own drive name.
			bool namedDrives = _driveNames.Count == _storageDirectories.Count + 1;
			// With three directories where the second is missing, "External" is removed at index
			// 1. That leaves Internal, SD Card, Custom against two folders, so the names and
			// folders stay aligned.
			foreach (string loc in _storageDirectories)
				if (System.IO.Directory.Exists (loc))
					_validDirs.Add (Path.Combine (loc, parentDir + @"/" + omn3DirName));
				else if (namedDrives)
					_driveNames.RemoveAt (_validDirs.Count);

			App.SharedApp.CopyFilesVM.SourceDirectory = App.SharedApp.SettingsVM.MapDataDirectory;
			PathPicker.ItemsSource = _driveNames;
			SelectMapDataDrive ();

			// A named drive shows its fixed target and needs no test. Custom shows the path entry
			// and search and starts untested.
			if (!PathPicker.SelectedItem.Equals ("Custom"))
			{
				TableView.Children.Remove (CustomPathSection);
				TableView.Children.Remove (SearchSection);
				_pathTested = true;
			}
			else
			{
				TableView.Children.Remove (TargetLocationSection);
				TableView.Children.Add (SearchSection);
				_pathTested = false;
			}
		}

		OMN3.ViewModels.SettingsPanelViewModel settingsPanelVM;


		public OMN3.ViewModels.SettingsPanelViewModel SettingsPanelVM
		{
			get
			{
				// Created on first read and reused afterwards.
				if (settingsPanelVM == null)
				{
					settingsPanelVM = new OMN3.ViewModels.SettingsPanelViewModel ();
				}
				return settingsPanelVM;
			}
		}


		/// <summary>
		/// Selects the drive whose folder equals the current source directory and fills the path
		/// box with that folder. If none matches, the last entry, Custom, is chosen.
		/// </summary>
		void SelectMapDataDrive ()
		{
			bool set = false;


			// _validDirs and _driveNames line up by index, because a missing directory is skipped
			// together with its drive name and later entries shift down in both lists.
			for (int i = 0; i < _validDirs.Count; i++)
				if (_validDirs[i].Equals (App.SharedApp.CopyFilesVM.SourceDirectory))
				{
					PathPicker.SelectedItem = _driveNames[i];
					TxtCustomPath.Text = _validDirs[PathPicker.SelectedIndex];
					set = true;
					break;
				}

			if (!set)
				PathPicker.SelectedItem = _driveNames[_driveNames.Count - 1];

		}


		void PickerUnfocused (object sender, EventArgs e)
		{
		}


		/// <summary>
		/// Switches the visible sections to fit the picked entry and resets the destination, test
		/// result and progress text.
		/// </summary>
		private async void PathPicker_SelectedIndexChanged (object sender, EventArgs e)
		{
			if (PathPicker.SelectedItem.Equals ("Custom"))
			{
				if (!TableView.Children.Contains (CustomPathSection))
					TableView.Children.Insert (2, CustomPathSection);

				if (TableView.Children.Contains (TargetLocationSection))
					TableView.Children.Remove (TargetLocationSection);

				if (!TableView.Children.Contains (SearchSection))
					TableView.Children.Add (SearchSection);

				App.SharedApp.CopyFilesVM.DestinationDirectory = "";
				LblTargetPath.Text = "";
				TxtCustomPath.Text = "";
				_pathTested = false;
				await Task.Delay (200);
				TxtCustomPath.Focus ();
			}
			else
			{
				// SelectedIndex is a valid _validDirs index here, because Custom, the only entry
				// without a folder, is handled above.
				TxtCustomPath.Text = _validDirs[PathPicker.SelectedIndex];
				LblTargetPath.Text = _validDirs[PathPicker.SelectedIndex];
				_pathTested = true;

				App.SharedApp.CopyFilesVM.DestinationDirectory = TxtCustomPath.Text;
				if (TableView.Children.Contains (CustomPathSection))
					TableView.Children.Remove (CustomPathSection);

				if (!TableView.Children.Contains (TargetLocationSection))
					TableView.Children.Insert (2, TargetLocationSection);

				if (TableView.Children.Contains (SearchSection))
					TableView.Children.Remove (SearchSection);
			}
			App.SharedApp.CopyFilesVM.ProgressString = "";
			TestResultCell.Text = "";
			// Re-raised so the constructor's handler recomputes the move button from the new
			// _pathTested.
			App.SharedApp.CopyFilesVM.CopyCommand.RaiseCanExecuteChanged ();
		}


		void TxtPathUnfocused (object sender, EventArgs e)
		{
			TestResultCell.Text = "";
		}


		void TestClicked (object sender, EventArgs e)
		{
			// Only a path that passes App.TestPath becomes the copy destination. A failure keeps
			// the previous destination but marks the path untested.
			if (App.TestPath (TxtCustomPath.Text))
			{
				App.SharedApp.CopyFilesVM.DestinationDirectory = TxtCustomPath.Text;
				TestResultCell.TextColor = Color.Green;
				TestResultCell.Text = "Valid path";
				_pathTested = true;
			}
			else
			{
				TestResultCell.TextColor = Color.Red;
				TestResultCell.Text = "Invalid path";
				_pathTested = false;
			}
			App.SharedApp.CopyFilesVM.CopyCommand.RaiseCanExecuteChanged ();
		}


		public void MoveMapsClicked (object sender, EventArgs e)
		{
			App.SharedApp.CopyFilesVM.CopyCommand.Execute (null);
		}


		void StreamingToggled (object sender, EventArgs e)
		{
			UpdateTable ();
		}


		void UpdateTable ()
		{
			// The Wi-Fi cell is shown at table position 2 only while streaming is enabled.
			if (App.SharedApp.SettingsVM.StreamingEnabled)
			{
				if (!TableView.Children.Contains (WifiCell))
					TableView.Children.Insert (2, WifiCell);
			}
			else
			if (TableView.Children.Contains (WifiCell))
				TableView.Children.Remove (WifiCell);
		}


		/// <summary>
		/// Lists every directory from App.getStorageDirectories. Unlike the picker, directories
		/// that do not exist are not filtered out.
		/// </summary>
		void SearchDrivesClicked (object sender, EventArgs e)
		{
			LblPaths.Text = "Directories on phone are:\n";
			List<string> dir = App.getStorageDirectories ();
			foreach (string din in dir)
				LblPaths.Text += din + "\n";
		}
	}
}
