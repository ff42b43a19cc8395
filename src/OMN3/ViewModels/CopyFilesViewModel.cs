/*
 * A view model that moves every file under the packages folder into a chosen destination folder on
 * a background worker and reports percentage progress to bound properties. Copy asks for
 * confirmation and starts the first worker, which records each destination path it produces. If
 * the user cancels mid-move, the cancel handler waits for that worker to stop, swaps the two
 * directory fields and runs a second worker that moves only the recorded files back. Both workers
 * share the same progress and completion handlers, and only a completed, uncancelled run updates
 * and saves the stored folder settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using OMN3.Commands;
using OMN3.Util;
using OMN3Core.Utils;

namespace OMN3.ViewModels
{
    public class CopyFilesViewModel : BaseViewModel
    {
        private string _destinationDirectory;
        private int _progress;
        private string _progressString;
        private string _sourceDirectory;
        /// <summary>
        /// Destination paths written by the forward move, replaced at the start of each move; the
        /// revert moves only files found in this set.
        /// </summary>
        private HashSet<string> _movedFiles = new HashSet<string>();

        /// <summary>
        /// Forward-move worker; the only one that can be cancelled.
        /// </summary>
        private readonly BackgroundWorker tBackgroundWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };

        /// <summary>
        /// Revert worker; it takes no cancellation, so a revert always runs to the end.
        /// </summary>
        private readonly BackgroundWorker tBackgroundWorker2 = new BackgroundWorker
        {
            WorkerReportsProgress = true
        };

        public CopyFilesViewModel()
        {
            CopyCommand = new RelayCommand(Copy, CanCopy);
            CancelCopyCommand = new RelayCommand(ExecuteCancelCopyCommand, CanCancelCopyCommand);
            SourceDirectory = StaticSettings.PackagesFolder;
            CopyCommand.RaiseCanExecuteChanged();
        }

        public RelayCommand CopyCommand { get; internal set; }
        public RelayCommand CancelCopyCommand { get; internal set; }

        /// <summary>
        /// True only strictly between 0 and 100, so it turns false both before a move and when the
        /// final 100 report arrives.
        /// </summary>
        public bool MovingMapData => _progress > 0 && _progress < 100;

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                NotifyPropertyChanged(nameof(Progress));
                NotifyPropertyChanged(nameof(MovingMapData));
                NotifyPropertyChanged(nameof(CanCancelCopyCommand));
                NotifyPropertyChanged(nameof(CancelCopyCommand));
                // Re-evaluates CanCopy, which requires Progress to be 0, so the copy command stays
                // disabled while a move or revert is running.
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        public string SourceDirectory
        {
            get => _sourceDirectory;
            set
            {
                _sourceDirectory = value;
                NotifyPropertyChanged(nameof(SourceDirectory));
                NotifyPropertyChanged(nameof(CopyCommand));
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        public string DestinationDirectory
        {
            get => _destinationDirectory;
            set
            {
                _destinationDirectory = value;
                NotifyPropertyChanged(nameof(DestinationDirectory));
                NotifyPropertyChanged(nameof(CopyCommand));
                CopyCommand.RaiseCanExecuteChanged();
            }
        }

        public string ProgressString
        {
            get => _progressString;
            set
            {
                _progressString = value;
                NotifyPropertyChanged(nameof(ProgressString));
                NotifyPropertyChanged(nameof(MovingMapData));
            }
        }

        private bool CanCancelCopyCommand() => true;

        /// <summary>
        /// Copy is allowed only when a destination is set, it differs from the source as a string,
        /// and no move is in progress.
        /// </summary>
        private bool CanCopy()
        {
            if (_destinationDirectory == null)
                return false;

            return _sourceDirectory != _destinationDirectory && Progress == 0;
        }

        /// <summary>
        /// Recursively lists files depth first, skipping directories that are reparse points so
        /// links and junctions are not followed out of the tree or round in loops.
        /// </summary>
        private static List<string> GetFiles(string sourceDir)
        {
            var allFiles = new List<string>();
            var files = Directory.GetFiles(sourceDir);

            foreach (var f in files)
                allFiles.Add(f);

            var dirs = Directory.GetDirectories(sourceDir);
            foreach (var d in dirs)
                if ((File.GetAttributes(d) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                    allFiles.AddRange(GetFiles(d));
            return allFiles;
        }

        /// <summary>
        /// Shared by both workers, so the text says Moving even while reverting.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
            ProgressString = string.Format("Moving - {0}% done.", e.ProgressPercentage);
        }

        /// <summary>
        /// Shared by both workers; after a revert the directory fields are swapped, so on success
        /// DestinationDirectory is the original folder and the settings are written back to it.
        /// </summary>
        private async void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ProgressString = "Move failed.";
            }
            else if (e.Cancelled)
            {
                ProgressString = "Move cancelled.";
            }
            else
            {
                StaticSettings.PackagesFolder = DestinationDirectory;
                // For example, a destination of D:\Maps makes the gazetteers folder
                // D:\Maps\findplace, created if absent.
                StaticSettings.GazetteersFolder = Directory.CreateDirectory(Path.Combine(StaticSettings.PackagesFolder, "findplace")).FullName;


                await StaticSettings.SaveAsync();
                SourceDirectory = StaticSettings.PackagesFolder;
                ProgressString = "Move Finished";
            }

            // Reset last so CanCopy becomes true again and MovingMapData false whatever the
            // outcome.
            Progress = 0;
        }

        public async void Copy()
        {
            var validQuestion = await MessageBoxShared.ShowQuestionAsync(
                "Depending on how much mapping you have, moving your map data could take a while. If you cancel the copy, we will move the copied data back to the original location. Are you sure you wish to move your map data? ",
                "Move Map Data ?");
            // A declined prompt or a worker still running ends here before any state changes.
            if (!validQuestion || tBackgroundWorker.IsBusy || tBackgroundWorker2.IsBusy)
                return;

            // Handlers are removed before adding so repeated moves do not attach them twice;
            // removing a handler that is not attached does nothing.
            tBackgroundWorker.DoWork -= bw_DoWork;
            tBackgroundWorker.ProgressChanged -= bw_ProgressChanged;
            tBackgroundWorker.RunWorkerCompleted -= bw_RunWorkerCompleted;
            tBackgroundWorker.DoWork += bw_DoWork;
            tBackgroundWorker.ProgressChanged += bw_ProgressChanged;
            tBackgroundWorker.RunWorkerCompleted += bw_RunWorkerCompleted;

            Progress = 0;
            ProgressString = "Starting move";

            // Checked after the status text is set, so a missing directory leaves Starting move
            // shown with no worker started.
            if (_sourceDirectory == null || _destinationDirectory == null)
                return;

            var arguments = new Tuple<string, string>(_sourceDirectory, _destinationDirectory);
            tBackgroundWorker.RunWorkerAsync(arguments);
        }

        private async void ExecuteCancelCopyCommand()
        {
            // Acts only while a move has reported progress; a Progress of 0 means nothing has
            // started or a previous run has finished.
            if (Progress <= 0 || !tBackgroundWorker.WorkerSupportsCancellation) return;
            tBackgroundWorker.CancelAsync();
            // Polls every 50 ms so the UI thread stays responsive while the forward worker reaches
            // its next cancellation check.
            while (tBackgroundWorker.IsBusy)
                await Task.Delay(50);
            if (tBackgroundWorker2.IsBusy) return;
            tBackgroundWorker2.ProgressChanged -= bw_ProgressChanged;
            tBackgroundWorker2.RunWorkerCompleted -= bw_RunWorkerCompleted;
            tBackgroundWorker2.ProgressChanged += bw_ProgressChanged;
            tBackgroundWorker2.RunWorkerCompleted += bw_RunWorkerCompleted;

            Progress = 0;
            ProgressString = "Reverting System.";

            tBackgroundWorker2.DoWork -= bw_DoWorkRepair;
            tBackgroundWorker2.DoWork += bw_DoWorkRepair;
            tBackgroundWorker2.WorkerSupportsCancellation = false;
            Progress = 0;
            // Swapping source and destination lets the revert reuse the same argument shape,
            // moving files from where they now are back to where they came from.
            var vTEMP = _sourceDirectory;
            _sourceDirectory = _destinationDirectory;
            _destinationDirectory = vTEMP;
            if (_sourceDirectory == null || _destinationDirectory == null)
                return;

            var arguments = new Tuple<string, string>(_sourceDirectory, _destinationDirectory);
            tBackgroundWorker2.RunWorkerAsync(arguments);
        }

        private void bw_DoWorkRepair(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var arg = (Tuple<string, string>) e.Argument;
            var sourceDir = arg.Item1;
            var destinationDir = arg.Item2;

            if (string.IsNullOrEmpty(sourceDir)) return;
            // Keeps only files the forward move recorded, so files in the destination that the
            // move did not report stay where they are.
            var allFiles = GetFiles(sourceDir).FindAll(_movedFiles.Contains);
            var numberOfFilesTotal = allFiles.Count;
            double numFiles = 0d;
            foreach (var fileLocation in allFiles.ToArray())
            {
                // Rebuilds the path under the other root by string replacement, e.g.
                // D:\Maps\a\b.map becomes C:\Pkg\a\b.map when reverting from D:\Maps to C:\Pkg.
                var subLocation = fileLocation.Replace(sourceDir, destinationDir);
                var directoryLocation = new FileInfo(subLocation).DirectoryName;

                if (directoryLocation == null)
                    return;

                if (!Directory.Exists(directoryLocation))
                    Directory.CreateDirectory(directoryLocation);

                // If a file already exists at the target, the moved copy is deleted and the
                // existing one kept.
                if (!File.Exists(subLocation))
                    File.Move(fileLocation, subLocation);
                else
                    File.Delete(fileLocation);
                numFiles += 1d;
                var progress = numFiles / numberOfFilesTotal * 100d;
                // Capped at 99 so 100 is reported only after empty-directory cleanup; with 200
                // files, the 199th gives 99.5 and is held at 99.
                if (progress > 99) progress = 99d;
                worker?.ReportProgress((int) progress);
            }

            DeleteEmptyDirectories(sourceDir);
            worker?.ReportProgress(100);
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var arg = (Tuple<string, string>) e.Argument;
            var sourceDir = arg.Item1;
            var destinationDir = arg.Item2;

            // An empty or null source ends the work at once with no progress reported, and
            // completion still runs.
            if (string.IsNullOrEmpty(sourceDir)) return;
            var allFilesOriginalDir = GetFiles(sourceDir);

            // ReSharper disable once UnusedVariable
            var allFilesNewDir = GetFiles(Directory.CreateDirectory(destinationDir).FullName);

            // A fresh set per move, so a later revert only sees files from the latest move.
            _movedFiles = new HashSet<string>();
            var numberOfFilesTotal = allFilesOriginalDir.Count;
            double numFiles = 0d;
            foreach (var fileLocation in allFilesOriginalDir.ToArray())
            {
                // Cancellation is checked before each file, so the file in flight always finishes
                // moving and is recorded.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // For example, C:\Pkg\a\b.map becomes D:\Maps\a\b.map; every occurrence of the
                // source string in the path is replaced.
                var subLocation = fileLocation.Replace(sourceDir, destinationDir);
                var directoryLocation = new FileInfo(subLocation).DirectoryName;
                // A null directory name ends the whole move here, skipping cleanup and the final
                // 100 report.
                if (directoryLocation == null)
                    return;

                if (!Directory.Exists(directoryLocation))
                    Directory.CreateDirectory(directoryLocation);

                if (!File.Exists(subLocation))
                    File.Move(fileLocation, subLocation);
                else
                    File.Delete(fileLocation);
                // Recorded whether the file was moved or the source copy deleted, since in both
                // cases a file sits at this path.
                _movedFiles.Add(subLocation);
                numFiles += 1d;
                var progress = numFiles / numberOfFilesTotal * 100d;
                if (progress > 99) progress = 99d;
                worker?.ReportProgress((int) progress);
            }

            // Runs after a cancel too, removing folders the partial move emptied.
            DeleteEmptyDirectories(sourceDir);
            worker?.ReportProgress(100);
            tBackgroundWorker.DoWork -= null;
        }

        /// <summary>
        /// Post-order: children are cleaned first so a parent emptied by that becomes deletable in
        /// the same pass; the start folder itself is never deleted.
        /// </summary>
        private static void DeleteEmptyDirectories(string startLocation)
        {
            foreach (var directory in Directory.GetDirectories(startLocation))
            {
                DeleteEmptyDirectories(directory);
                if (Directory.GetFiles(directory).Length == 0 &&
                    Directory.GetDirectories(directory).Length == 0)
                {
                    Directory.Delete(directory, false);
                }
            }
        }
    }
}
