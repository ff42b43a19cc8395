/*
 * Shows a page where the user browses icon folders and icons, then acts on a chosen one through an
 * action sheet, per-row context menus and a folder picker. Pages are built through CreateAsync,
 * which creates and awaits the view model before binding, so XAML bindings reach it through
 * IconVM. ItemSelected records the chosen folder or icon in two fields, which ShowMenu, MoveAsync
 * and PickerUnfocused later act on. Close releases list data, selection and binding on the main
 * thread, then asks the registered icon manager window to close. Each handler passes exceptions to
 * LoggingHelper.LogException and throws what it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;

using OMN3.Services;
using OMN3.ViewModels;

using omn3Functions.Shared.Suppot.Utils;

using OMN3Core.Interfaces.CoreWindows;

namespace OMN3.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconManager : ContentPage
    {
        /// <summary>
        /// Folder last chosen in the list; ItemSelected replaces it, and Rename falls back to its
        /// name when no icon is held.
        /// </summary>
        MelvatraIconFolder _selectedFolder;
        /// <summary>
        /// Icon last chosen; it keeps IsSelected true while held and is cleared on each new
        /// selection and on Close. Select, Rename and Move act on it.
        /// </summary>
        MelvatraIcon _selectedIcon;
        
        /// <summary>
        /// Only loads the XAML; IconVM stays null until a CreateAsync overload sets it.
        /// </summary>
        public IconManager()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }


        }

        /// <summary>
        /// The view model is initialized before BindingContext is set, so the first binding pass
        /// reads loaded data.
        /// </summary>
        public static async Task<IconManager> CreateAsync(SelectCommandEnum SelectedCommand)
        {
            try
            {
                IconManager iconManager = new IconManager();

                iconManager.IconVM = new IconManagerViewModel();

                await iconManager.IconVM.InitAsync(SelectedCommand);

                // The context is the page itself, not the view model, so bindings go through the
                // IconVM property.
                iconManager.BindingContext = iconManager;

                return iconManager;
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

        }

        /// <summary>
        /// Same sequence as the other overload, with initialization driven by a route editing
        /// option.
        /// </summary>
        public static async Task<IconManager> CreateAsync(RouteEditingIconOption option)
        {
            try
            {
                IconManager iconManager = new IconManager();

                iconManager.IconVM = new IconManagerViewModel();

                await iconManager.IconVM.InitAsync(option);

                iconManager.BindingContext = iconManager;

                return iconManager;
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

        }

        public IconManagerViewModel GetViewModel()
        {
            try
            {
                return IconVM;
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

        }

        public IconManagerViewModel IconVM { get; private set; }


        /// <summary>
        /// Offers only actions whose command reports CanExecute(null) true, then dispatches on the
        /// returned button text. The titles are also the switch keys, so both must change together.
        /// obj is the item whose image was tapped; it is used only to refresh that item after
        /// Favourite.
        /// </summary>
        async void ShowMenu(INotifyPropertyChanged obj)
        {
            try
            {
                List<string> actions = new List<string>();

                if (IconVM.SelectCommand.CanExecute(null))
                {
                    actions.Add("Select");
                }
                if (IconVM.FavouriteCommand.CanExecute(null))
                {
                    actions.Add("Favourite");
                }
                if (IconVM.RenameCommand.CanExecute(null))
                {
                    actions.Add("Rename");
                }
                if (IconVM.DeleteCommand.CanExecute(null))
                {
                    actions.Add("Delete");
                }
                // Move is offered under the same condition as Select.
                if (IconVM.SelectCommand.CanExecute(null))
                {
                    actions.Add("Move");
                }
                if (IconVM.ImportCommand.CanExecute(null))
                {
                    actions.Add("Import");
                }
                // Any returned text not listed below, such as Cancel, matches no case and nothing
                // runs.
                var action = await Application.Current.MainPage.DisplayActionSheet("OMN", "Cancel", null, actions.ToArray());

                switch (action)
                {
                    case "Rename":

                        // Rename gets the held icon's name if there is one, otherwise the held
                        // folder's name, or null when neither is held.
                        if (_selectedIcon != null)
                        {
                            IconVM.RenameCommand.Execute(_selectedIcon?.IconName);
                        }
                        else
                        {
                            IconVM.RenameCommand.Execute(_selectedFolder?.FolderName);
                        }

                        IconVM.RefreshList();

                        break;

                    case "Delete":

                        IconVM.DeleteCommand.Execute(null);
                        IconVM.RefreshList();
                        break;

                    case "Favourite":
                        IconVM.FavouriteCommand.Execute(null);
                        IconVM.RefreshItem(obj);
                        break;

                    case "Select":
                        IconVM.SelectCommand.Execute(_selectedIcon.IconName);
                        break;

                    case "Move":

                        // This only fills and opens the picker; the move itself happens in
                        // PickerUnfocused when the user leaves the picker.
                        await MoveAsync();

                        break;

                    case "Import":

                        IconVM.ImportCommand.Execute(null);

                        await IconVM.RefreshList();

                        break;
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }


        }

        /// <summary>
        /// Refills the picker in IconVM.Folders order, so picker index i is Folders[i];
        /// PickerUnfocused relies on that match. Focus opens the picker.
        /// </summary>
        async Task MoveAsync()
        {
            try
            {
                FolderPicker.Items.Clear();

                foreach (MelvatraIconFolder folder in IconVM.Folders)
                {
                    FolderPicker.Items.Add(folder.FolderName);
                }

                FolderPicker.Focus();

            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }
                
        /// <summary>
        /// Tapping a folder toggles it. The view model collapses or expands its rows based on the
        /// current flag, then the flag is flipped so the next tap does the opposite. Taps on icons
        /// are ignored here.
        /// </summary>
        void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item is MelvatraIconFolder)
                {
                    MelvatraIconFolder folder = (MelvatraIconFolder)e.Item;

                    if (folder.IsExpanded)
                    {
                        IconVM.CollapseItem(folder);
                    }
                    else
                    {
                        IconVM.ExpandItem(folder);
                    }

                    folder.IsExpanded = !folder.IsExpanded;
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        void ItemLongTapped(object sender, ItemTappedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs when the picker closes. SelectedIndex -1 means nothing was picked, so nothing
        /// moves. Picking the third name gives index 2, and Folders[2].FolderName is passed with
        /// the held icon to MoveFolderAsync.
        /// </summary>
        async void PickerUnfocused(object sender, EventArgs e)
        {
            try
            {
                if (FolderPicker.SelectedIndex > -1)
                {
                    string folderName = IconVM.Folders[FolderPicker.SelectedIndex].FolderName;

                    await IconVM.MoveFolderAsync(_selectedIcon, folderName);

                    MainThread.BeginInvokeOnMainThread(() => { IconVM.RefreshList(); });

                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        /// Every selection first unmarks the held icon, so at most one icon is marked at a time. A
        /// folder becomes the held folder, and its index goes to the view model. An icon sets the
        /// index of its parent folder, so folder-scoped logic works on the icon's folder. The held
        /// folder is left as it was.
        /// </summary>
        async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (_selectedIcon != null)
                {
                    _selectedIcon.IsSelected = false;
                    _selectedIcon = null;
                }

                if (e.SelectedItem is MelvatraIconFolder folder)
                {
                    if (_selectedFolder != null)
                    {
                        // Only the previous folder's IsExpanded flag is reset here; the view
                        // model's collapse step is not called.
                        _selectedFolder.IsExpanded = false;
                        _selectedFolder = null;
                    }

                    _selectedFolder = folder;

                    // IndexOf gives -1 when the folder is not in Folders, and that value is passed
                    // on unchanged.
                    int selectedIndex = IconVM.Folders.IndexOf(folder);
                                        
                    IconVM.SelectedFolderIndexValue = selectedIndex; 

                    IconVM.OnFolderSelectionChanged();
                    
                }
                else if (e.SelectedItem is MelvatraIcon icon)
                {
                    MelvatraIconFolder parent = IconVM.ParentFolder(icon);

                    int selectedIndex = IconVM.Folders.IndexOf(parent);
                    
                    IconVM.SelectedFolderIndexValue = selectedIndex; 
                    
                    _selectedIcon = icon;

                    _selectedIcon.IsSelected = true;

                    IconVM.OnListSelectionChanged();
                }

            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

           
        }

        /// <summary>
        /// Back is routed to Close, and returning true stops the default back navigation from also
        /// running.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Close();

                return true;
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
          
        }

        public void OnCancel(object sender, EventArgs e)
        {
            try
            {
                // Don't cancel if the sync is being executed.
                if (IconVM.IsSyncRunning == false)
                {
                    Close();
                }
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        /// The teardown is queued on the main thread because it touches listView and bindings. The
        /// view model's items are emptied and detached, the list source is removed and the icon
        /// mark is cleared. Then the view model and binding context are dropped and the window is
        /// closed. After this, IconVM is null.
        /// </summary>
        void Close()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (IconVM != null)
                    {
                        IconVM.Items?.Clear();
                        IconVM.Items = null;
                    }

                    listView.ItemsSource = null;

                    if (_selectedIcon != null)
                    {
                        _selectedIcon.IsSelected = false;
                    }

                    _selectedIcon = null;
                    IconVM = null;

                    this.BindingContext = null;

                    // The window is looked up in the service container; if the provider or the
                    // registration is missing, the null-conditional calls skip the close.
                    Startup.ServiceProvider?.GetService<IIconManagerWindow>()?.Close();
                });


            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

        }

        /// <summary>
        /// The tapped image's BindingContext is its row's item, either a folder or an icon. The row
        /// selection is queued on the main thread, and ShowMenu is started without awaiting it. The
        /// cast requires the item to implement INotifyPropertyChanged.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            try
            {
                var item = (sender as Image).BindingContext;

                MainThread.BeginInvokeOnMainThread(() => { listView.SelectedItem = item; });

                ShowMenu((INotifyPropertyChanged)item);
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }
        }

        /// <summary>
        /// Builds each cell's four context menu items from the view model's commands. No
        /// CommandParameter is set, so each command runs with null.
        /// </summary>
        void OnBindingContextChange(object sender, EventArgs e)
        {
            try
            {
                base.OnBindingContextChanged();

                // This checks the page's BindingContext, not the cell's; after Close it is null,
                // so no menu is built.
                if (BindingContext == null) { return; }

                ViewCell viewCell = (ViewCell)sender;

                // Clearing first stops the items from piling up when a cell is rebound or reused.
                viewCell.ContextActions.Clear();

                MenuItem Select = new MenuItem()
                {
                    Text = "Select",
                    Command = IconVM.SelectCommand
                };


                MenuItem Fav = new MenuItem()
                {
                    Text = "Favourite",
                    Command = IconVM.FavouriteCommand
                };

                MenuItem Rename = new MenuItem()
                {
                    Text = "Rename",
                    Command = IconVM.RenameCommand
                };

                MenuItem Delete = new MenuItem()
                {
                    Text = "Delete",
                    Command = IconVM.DeleteCommand
                };

                viewCell.ContextActions.Add(Select);
                viewCell.ContextActions.Add(Fav);
                viewCell.ContextActions.Add(Rename);
                viewCell.ContextActions.Add(Delete);
            }
            catch (Exception exc)
            {
                throw LoggingHelper.LogException(exc);
            }

        }
    }
}
