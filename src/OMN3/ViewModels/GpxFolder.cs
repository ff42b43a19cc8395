/*
 * Represents a folder of GPX files as a selectable list item. Selecting it deselects the
 * previously selected folder, runs the base selection, then stores its own position in the shared
 * view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Models;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    public class GpxFolder : GMItem
    {
        public ObservableCollection<GpxFile> Gpxs { get; set; }

        public GpxFolder()
        {
            Gpxs = new ObservableCollection<GpxFile>();
        }
        public string Name { get; set; }

        public override async Task SelectItemAsync()
        {
            var prevFolder = _OpenViewModel.SelectedFolderIndexValue;
            // The previous folder is skipped when nothing is selected (-1), Folders is null, or
            // the stored index is past the end.
            if (prevFolder != -1 && _OpenViewModel.Folders != null && _OpenViewModel.Folders.Count > prevFolder)
            {
                var folder = _OpenViewModel.Folders[prevFolder];
                if (folder != null)
                {
                    folder.IsSelected = false;
                }
            }
            await base.SelectItemAsync();

            // This is -1 if the folder is not in Folders, and that value is passed on unchanged.
            var newFolder = _OpenViewModel.Folders.IndexOf(this);
            await _OpenViewModel.SetSelectedFolderIndexValue(newFolder);
        }


    }
}
