using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN3.Services;
using OMN3.UI;
using OMN3.Util;
using OMN3Core.Interfaces;
using OMN3Core.Interfaces.CoreWindows;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;
using IconManager = OMN3.Services.IconManager;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The icon manager page: the icon folders, with the icons of the expanded folders under them,
    /// and the actions on the selected icon or folder. What Select does depends on what the page
    /// was opened for: a default icon, the GPS marker or the icons of the selected waypoints.
    /// </summary>
    public class IconManagerViewModel : BaseViewModel
    {
        private SelectCommandEnum _selectCommand = SelectCommandEnum.GPXManager;
        private RouteEditingIconOption? _routeEditingOption;
        private ObservableCollection<INotifyPropertyChanged> _items = new ObservableCollection<INotifyPropertyChanged>();
        /// <summary>
        /// The value -1 means no folder. SelectedFolder returns null for any index outside Folders.
        /// </summary>
        private int _selectedFolderIndexValue = -1;
        private bool _isSyncRunning;

        public IconManagerViewModel()
        {
            // The can-execute predicates read IconManager's selection state. Buttons update only
            // when RaiseCanExecuteChanged runs.
            SelectCommand = new Command<string>(async name => await SelectAsync(name), _ => IconManager.OnlyOneSelected());
            FavouriteCommand = new Command(async () => await FavouriteAsync(), () => IconManager.ItemsSelected());
            RenameCommand = new Command<string>(async name => await RenameAsync(name), _ => IconManager.OnlyOneSelected() || SelectedFolder != null);
            DeleteCommand = new Command(async () => await DeleteAsync(), () => IconManager.ItemsSelected() || SelectedFolder != null);
            ImportCommand = new Command(async () => { await IconManager.Import(SelectedFolder?.FolderName); await RefreshList(); }, () => SelectedFolder != null);
            NewFolderCommand = new Command(async () => await NewFolderAsync());
            SyncCommand = new Command(async () => await SyncAsync(), () => !IsSyncRunning);
        }

        public async Task InitAsync(SelectCommandEnum aSelectCommand)
        {
            _selectCommand = aSelectCommand;
            // The route option is cleared so that a previous route-editing opening does not carry
            // over.
            _routeEditingOption = null;
            await LoadAsync();
        }

        public async Task InitAsync(RouteEditingIconOption aOption)
        {
            // Route editing always uses the GPXManager mode, so SelectAsync reaches the default
            // branch, where the option decides what is changed.
            _selectCommand = SelectCommandEnum.GPXManager;
            _routeEditingOption = aOption;
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            try
            {
                // Icons are loaded only when none are loaded yet. Every opening starts with
                // nothing selected.
                if (!IconManager.Any())
                    await IconManager.LoadAsync();
                IconManager.UnSelectAll();
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public ObservableCollection<MelvatraIconFolder> Folders => IconManager.IconFolders;

        public ObservableCollection<INotifyPropertyChanged> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public int SelectedFolderIndexValue
        {
            get => _selectedFolderIndexValue;
            set => SetProperty(ref _selectedFolderIndexValue, value);
        }

        public bool IsSyncRunning
        {
            get => _isSyncRunning;
            set
            {
                // Only an actual change refreshes the Sync button.
                if (SetProperty(ref _isSyncRunning, value))
                    SyncCommand.ChangeCanExecute();
            }
        }

        private MelvatraIconFolder SelectedFolder =>
            Folders != null && _selectedFolderIndexValue > -1 && _selectedFolderIndexValue < Folders.Count ? Folders[_selectedFolderIndexValue] : null;

        /// <summary>
        /// This is the first selected icon, taken in folder order, then icon order.
        /// </summary>
        private MelvatraIcon SelectedIcon => Folders?.SelectMany(f => f.Icons).FirstOrDefault(i => i.IsSelected);

        public Command<string> SelectCommand { get; }
        public Command FavouriteCommand { get; }
        public Command<string> RenameCommand { get; }
        public Command DeleteCommand { get; }
        public Command ImportCommand { get; }
        public Command NewFolderCommand { get; }
        public Command SyncCommand { get; }

        /// <summary>
        /// Rebuilds the list: every folder, followed by its icons when it is expanded.
        /// </summary>
        public async Task RefreshList()
        {
            await Task.Yield();
            var items = new ObservableCollection<INotifyPropertyChanged>();
            if (Folders != null)
            {
                foreach (var folder in Folders)
                {
                    items.Add(folder);
                    if (folder.IsExpanded)
                        foreach (var icon in folder.Icons)
                            items.Add(icon);
                }
            }
            Items = items;
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Puts the item back in its place, so its row is drawn again.
        /// </summary>
        public void RefreshItem(INotifyPropertyChanged aItem)
        {
            // IndexOf finds the first occurrence. Replacing the item with itself raises a Replace
            // change, so its row is redrawn.
            var index = Items?.IndexOf(aItem) ?? -1;
            if (index < 0)
                return;
            Items[index] = aItem;
        }

        public void CollapseItem(MelvatraIconFolder aFolder)
        {
            if (Items == null)
                return;
            // The folder row stays. Icons that are not listed are skipped by Remove.
            foreach (var icon in aFolder.Icons)
                Items.Remove(icon);
        }

        public void ExpandItem(MelvatraIconFolder aFolder)
        {
            if (Items == null)
                return;
            // The pre-increment places each missing icon right after the previous one. For a
            // folder at index 3 with icons A and B, A goes to 4 and B to 5. Icons already listed
            // do not move the index.
            var index = Items.IndexOf(aFolder);
            if (index < 0)
                return;
            foreach (var icon in aFolder.Icons)
            {
                if (!Items.Contains(icon))
                    Items.Insert(++index, icon);
            }
        }

        public MelvatraIconFolder ParentFolder(MelvatraIcon aIcon)
        {
            return Folders?.FirstOrDefault(f => f.Icons.Contains(aIcon));
        }

        public async Task MoveFolderAsync(MelvatraIcon aIcon, string aFolderName)
        {
            try
            {
                if (aIcon == null || string.IsNullOrEmpty(aFolderName))
                    return;
                await IconManager.MoveFolderAsync(aIcon, aFolderName);
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// A folder was picked: no icon stays selected.
        /// </summary>
        public void OnFolderSelectionChanged()
        {
            IconManager.UnSelectAll();
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// An icon was picked: it is the only selected icon.
        /// </summary>
        public void OnListSelectionChanged()
        {
            // When several icons are selected, the one kept is the first in folder order; all
            // others are cleared.
            var selected = SelectedIcon;
            if (Folders != null)
                foreach (var icon in Folders.SelectMany(f => f.Icons))
                    if (icon != selected)
                        icon.IsSelected = false;
            RaiseCanExecuteChanged();
        }

        private void RaiseCanExecuteChanged()
        {
            SelectCommand.ChangeCanExecute();
            FavouriteCommand.ChangeCanExecute();
            RenameCommand.ChangeCanExecute();
            DeleteCommand.ChangeCanExecute();
            ImportCommand.ChangeCanExecute();
        }

        private async Task SelectAsync(string aIconName)
        {
            try
            {
                var icon = SelectedIcon;
                // With no icon selected, the icon named by the command parameter is used.
                if (icon == null && !string.IsNullOrEmpty(aIconName))
                    icon = IconManager.GetMelvatraIcon(aIconName);
                if (icon == null)
                    return;

                var settings = App.SharedApp.SettingsVM;
                switch (_selectCommand)
                {
                    case SelectCommandEnum.DefaultWaypointIcon:
                        settings.DefaultWpIcon = icon;
                        break;
                    case SelectCommandEnum.DefaultRoutepointIcon:
                        settings.DefaultRtIcon = icon;
                        break;
                    case SelectCommandEnum.DefaultTrackpointIcon:
                        settings.DefaultTkIcon = icon;
                        break;
                    case SelectCommandEnum.GPSMarker:
                        settings.DefaultGpsIcon = icon;
                        break;
                    default:
                        // In route-editing mode the waypoint icons on the route are changed;
                        // otherwise the icons of the selected waypoints are.
                        if (_routeEditingOption == RouteEditingIconOption.WpIconOnRoute)
                            App.SharedApp.MenuVM.ChangeWpIconsOnRoute(icon.DisplayName);
                        else
                            App.SharedApp.MenuVM.ChangeWpIcon(icon.DisplayName);
                        break;
                }

                // The icon's bytes are loaded before the window closes. If no icon manager window
                // is registered, nothing closes.
                await icon.LoadBytes();
                Startup.ServiceProvider.GetService<IIconManagerWindow>()?.Close();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task FavouriteAsync()
        {
            try
            {
                await IconManager.MarkFavouriteAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Renames the selected icon, or else the selected folder; aName is the current name.
        /// </summary>
        private async Task RenameAsync(string aName)
        {
            try
            {
                var icon = SelectedIcon;
                var folder = SelectedFolder;
                // A selected icon takes precedence over a selected folder.
                var current = icon?.DisplayName ?? folder?.FolderName;
                if (current == null)
                    return;

                var newName = await MessageBoxShared.ShowInputAsync("Please enter the new name.", "Rename", current);
                // A cancelled, blank or unchanged name does nothing.
                if (string.IsNullOrWhiteSpace(newName) || newName == current)
                    return;

                if (icon != null)
                    await IconManager.RenameAsync(icon, newName.Trim());
                else
                    await IconManager.RenameFolderAsync(folder.FolderName, newName.Trim());
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Deletes the selected icons, or else the selected folder.
        /// </summary>
        private async Task DeleteAsync()
        {
            try
            {
                if (IconManager.ItemsSelected())
                {
                    if (!await MessageBoxShared.ShowQuestionAsync("Delete the selected icons?", "Delete"))
                        return;
                    await IconManager.DeleteSelectedAsync();
                }
                else if (SelectedFolder != null)
                {
                    var folder = SelectedFolder;
                    // A folder that still holds icons is refused.
                    if (folder.Icons.Count > 0)
                    {
                        await MessageBoxShared.ShowAsync("Only an empty folder can be deleted.", "Delete");
                        return;
                    }
                    IconManager.DeleteFolder(folder.FolderName);
                    // The index is reset because the folder at that position is gone.
                    SelectedFolderIndexValue = -1;
                }
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task NewFolderAsync()
        {
            try
            {
                var name = await MessageBoxShared.ShowInputAsync("Please enter a name for the new folder.", "New Folder", "");
                if (string.IsNullOrWhiteSpace(name))
                    return;
                await IconManager.AddFolderAsync(name.Trim());
                await RefreshList();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        /// <summary>
        /// Syncs the icons with the cloud and loads them again.
        /// </summary>
        private async Task SyncAsync()
        {
            // The flag is set before the try, so the Sync button is disabled for the whole run and
            // re-enabled in finally.
            IsSyncRunning = true;
            try
            {
                var db = Startup.ServiceProvider.GetService<IDatabaseService>();
                await db.SyncIconsAsync(false, StaticSettings.UserId);
                await IconManager.ReLoadAsync();
                await RefreshList();
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, because the command lambda does not observe
                // the task.
                ex.LogException();
            }
            finally
            {
                IsSyncRunning = false;
            }
        }
    }
}
