/*
 * Groups icons under a folder name for an expandable list, exposing the expansion state and a
 * matching arrow image name.
 */
using System.Collections.ObjectModel;
using OMN3.ViewModels;

namespace OMN3.Services
{
    public class MelvatraIconFolder : BaseViewModel
    {
        bool _isExpanded;

        public ObservableCollection<MelvatraIcon> Icons { get; set; } = new ObservableCollection<MelvatraIcon>();

        public MelvatraIconFolder(string aFolderName)
        {
            FolderName = aFolderName;
        }

        public string FolderName { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                // Expanded is derived from this flag, so both are notified; true gives
                // "arrowexpanded", false "arrowcollapsed".
                OnPropertyChanged("IsExpanded");
                OnPropertyChanged("Expanded");
            }
        }

        public string Expanded
        {
            get { return IsExpanded ? "arrowexpanded" : "arrowcollapsed"; }
        }
    }
}
