/*
 * Represents one GPX file as a selectable list item whose flags are mirrored onto the GPX object
 * that GPXManager returns for FileName. Turning ShowOnMap on raises ShowOnMapChanged. Selecting
 * the file first selects its parent folder through the shared _OpenViewModel, then records the
 * file's own index.
 */
using System;
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Models;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    public class GpxFile : GMItem
    {
        public string FileName { get; set; }
        public string Id { get; set; }

        private bool showOnMap;

        public bool ShowOnMap
        {
            get => showOnMap;
            set
            {
                // Captured before the assignment, so the event fires only when the value goes from
                // false to true; setting true again still notifies bindings.
                var changed = showOnMap != value;
                
                this.showOnMap = value;
                // If no GPX is found for FileName, only this item's flag changes.
                var gpx = GPXManager.GetGpx(FileName);
                if (gpx != null)
                {
                    gpx.ShowOnMap = value;
                }
                OnPropertyChanged(nameof(ShowOnMap));

                if (changed && value == true)
                {
                    ShowOnMapChanged?.Invoke(this);
                }
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string DisplayedImage => "gpx-gpx.png";

        public override async Task SelectItemAsync()
        {
            await base.SelectItemAsync();
            GpxFolder folder = _OpenViewModel.GetParentFolder(this);
            var index = _OpenViewModel.Folders.IndexOf(folder);
            await _OpenViewModel.SetSelectedFolderIndexValue(index);
            IsSelected = true;
            // The index is read only after the folder selection has been awaited; -1 is stored if
            // this file is not in GpxFiles.
            index = _OpenViewModel.GpxFiles.IndexOf(this);
            _OpenViewModel.SelectedFileIndexValue = index;
            var gpx = GPXManager.GetGpx(FileName);
            if (gpx != null)
            {
                gpx.IsSelected = IsSelected;
            }
        }

    }
}
