/*
 * Backs one row of a folder-and-file list and binds its Xamarin.Forms commands to the app's shared
 * OpenViewModel. The constructor captures that view model and creates every command. Rename,
 * delete, share, move and save-as act on the view model's current selection indices, not on fields
 * of the item. When an action completes, the item notifies listeners through static delegates
 * shared by all instances. Property setters also raise change events for the read-only properties
 * that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using static OMN3.Enums;
using Xamarin.Essentials;
using OMN2.Map;
using System.Xml.Serialization;
using OMN3.Util;
using OMN3.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Linq;
using OMN3.Interfaces;

namespace OMN3.Models
{
    /// <summary>
    /// Subclasses override SelectItemAsync and OnShowMenu to add per-row behaviour.
    /// </summary>
    public class GMItem : IGMItem, INotifyPropertyChanged
    {
        public GMItem()
        {
            // Every command reads this reference without a null check, so App.SharedApp.OpenVM
            // must be set before any item is created.
            _OpenViewModel = App.SharedApp.OpenVM;

            CommandShowMenu = new Command<object>(OnShowMenu);
            // Rename and Delete are wrapped in lambdas because they return Task; the other
            // handlers are async void methods bound directly.
            CommandRename = new Command(async () => await OnRename());
            CommandDelete = new Command(async () => await OnDelete());
            CommandShare = new Command(OnShare);
            CommandMove = new Command(OnMove);
            CommandJump = new Command(OnJump);
            CommandSaveAs = new Command(OnSaveAs);
            CommandFileArrowTapped = new Command(OnArrowTapped);
        }

        private async void OnJump(object obj)
        {
            // Any parameter that is not a GpxFile is ignored.
            if (obj != null && obj is OMN3.ViewModels.GpxFile)
            {
                await _OpenViewModel.GotoAysnc(obj as GpxFile);

            }
        }

        protected readonly OpenViewModel _OpenViewModel;
        bool _isExpanded = false;

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Both notifications are raised even when the value is unchanged; Expanded is
                // notified because its image name is derived from this flag.
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                OnPropertyChanged(nameof(Expanded));
            }
        }

        bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The brush properties are notified so bound views re-read them whenever selection
                // changes.
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(BackgroundBrush));
                OnPropertyChanged(nameof(ForegroundBrush));


            }
        }


        public string Expanded
        {
            get
            {
                // Yields the image resource name for the row's arrow: "arrowcollapsed" or
                // "arrowexpanded".
                if (!IsExpanded)
                    return "arrowcollapsed";

                return "arrowexpanded";
            }
        }

        public Color BackgroundBrush
        {
            get
            {
                // The cast fails at run time if the app resource is missing or is not a Color.
                return (Color)App.SharedApp.Resources["BackgroundBrushDefault"];

            }
        }



        public Color ForegroundBrush
        {
            get
            {
                return (Color)App.SharedApp.Resources["PrimaryTextColor"];

            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public Command<object> CommandShowMenu { get; set; }
        public Command CommandRename { get; set; }
        public Command CommandDelete { get; set; }
        public Command CommandShare { get; set; }

        public Command CommandMove { get; set; }

        public Command CommandSaveAs { get; set; }

        public Command CommandJump { get; set; }

        public Command CommandFileArrowTapped { get; set; }
        private void OnArrowTapped()
        {
            // The item passes itself, so one shared handler can tell which row was tapped.
            ItemTapped?.Invoke(this);
        }

        private async void OnMove(object obj)
        {

            await MoveAsync();

        }

        private async void OnSaveAs(object obj)
        {

            await DuplicateAsync(true);

        }

        private async void OnShare(object obj)
        {
            // Fetches the GPX for the view model's current selection, saves it as FileName +
            // ".gpx" in the config folder, then opens the system share sheet on that path; xml is
            // the same object as gpx.
            var gpx = await _OpenViewModel.GetGpxFromDbAsync();

            var xml = gpx;
            var configPath = StaticSettings.GetConfigPath();
            var path = System.IO.Path.Combine(configPath, gpx.FileName + ".gpx");
            xml.Save(path);
            await Share.RequestAsync(new ShareFileRequest { Title = gpx.FileName, File = new ShareFile(path) });
        }

        private async Task OnDelete()
        {

            await _OpenViewModel.DeleteAsync();

            // RefreshList is invoked after the database call completes, so the list is rebuilt
            // without the removed entry.
            RefreshList?.Invoke();


        }

        private async Task OnRename()
        {


            await _OpenViewModel.RenameAsync(App.SharedApp.OpenVM);

            RefreshList?.Invoke();

        }

        protected virtual void OnShowMenu(object obj)
        {

            (obj as IGMItem).SelectItemAsync();
        }

        public virtual async Task SelectItemAsync()
        {
            // The base implementation only yields briefly.
            await Task.Delay(1);
        }

        public List<string> GetMenuOptions()
        {
            // Options are added in a fixed order, for example with a single file selected and only
            // delete enabled: Move, Share, Delete.
            var list = new List<string>();

            if (_OpenViewModel.SingleFileSelected)
            {
                list.Add("Move");
                list.Add("Share");
            }

            if (_OpenViewModel.RenameEnabled)
            {
                list.Add("Rename");
            }

            if (_OpenViewModel.DeleteEnabled)
            {
                list.Add("Delete");
            }

            return list;

        }

        private async Task DuplicateAsync(bool saveAs = false)
        {
            // Save As sends the file to its own selected folder; the non-short-circuit & evaluates
            // both index checks.
            if (_OpenViewModel.SelectedFolderIndexValue > -1 & _OpenViewModel.SelectedFileIndexValue > -1)
            {

                var fileToMove = _OpenViewModel.GpxFiles[_OpenViewModel.SelectedFileIndexValue];


                var folder = _OpenViewModel.Folders[_OpenViewModel.SelectedFolderIndexValue].Name;


                await _OpenViewModel.MoveGpxFolderInDbAsync(fileToMove, folder, saveAs);


                // The refresh is posted to the main thread because the folder list drives UI.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var parent = _OpenViewModel.Folders?[_OpenViewModel.SelectedFolderIndexValue];
                    if (parent != null)
                        RefreshFolder?.Invoke(parent);

                });

            }






        }

        private async Task MoveAsync(bool saveAs = false)
        {



            var folders = new List<string>();

            foreach (var folder in _OpenViewModel.Folders)
            {
                folders.Add(folder.Name);
            }

            // Tapping Cancel returns "Cancel", which IndexOf maps to -1 unless a folder has that
            // name, so nothing moves; duplicate names resolve to the first match.
            var action = await App.SharedApp.MainPage.DisplayActionSheet("OMN", "Cancel", null, folders.ToArray());

            if (action == null)
                return;

            var folderIndex = folders.IndexOf(action);

            await MoveToFolderAsync(folderIndex, saveAs);


        }

        private async Task MoveToFolderAsync(int folderIndex, bool saveAs = false)
        {
            // A folderIndex of -1 from the action sheet, or no selected file, skips the move
            // entirely.
            if (folderIndex > -1 & _OpenViewModel.SelectedFileIndexValue > -1)
            {

                var fileToMove = _OpenViewModel.GpxFiles[_OpenViewModel.SelectedFileIndexValue];


                var folder = _OpenViewModel.Folders[folderIndex].Name;


                await _OpenViewModel.MoveGpxFolderInDbAsync(fileToMove, folder, saveAs);


                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // No parent once the file was the last of its folder; the list is rebuilt all the same.
                    var parent = _OpenViewModel.Folders?.ElementAtOrDefault(_OpenViewModel.SelectedFolderIndexValue);
                    RefreshFolder?.Invoke(parent);

                });

            }



        }

        /// <summary>
        /// These static delegates are shared by every instance, so each new assignment replaces the
        /// previous handler for all rows.
        /// </summary>
        public static RefreshDelegate RefreshList;

        public static RefreshFolderDelegate RefreshFolder;

        public static ShowOnMapChangeDelegate ShowOnMapChanged;

        public static ItemTappedDelegate ItemTapped;




    }


}
