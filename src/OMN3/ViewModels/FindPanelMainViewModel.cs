using Xamarin.Forms;

namespace OMN3.ViewModels
{
    /// <summary>
    /// Which tab of the find panel is shown: find a place, or go to a grid reference. The tab
    /// shown is marked by its coloured bar.
    /// </summary>
    public class FindPanelMainViewModel : BaseViewModel
    {
        private bool _isFindSelected = true;

        public bool IsFindSelected
        {
            get => _isFindSelected;
            set
            {
                if (SetProperty(ref _isFindSelected, value))
                {
                    RaisePropertyChanged(nameof(IsGridRefSelected));
                    RaisePropertyChanged(nameof(FindColor));
                    RaisePropertyChanged(nameof(GridRefColor));
                }
            }
        }

        public bool IsGridRefSelected => !IsFindSelected;

        public Color FindColor => IsFindSelected ? SelectedColor : Color.Transparent;

        public Color GridRefColor => IsGridRefSelected ? SelectedColor : Color.Transparent;

        private static Color SelectedColor =>
            Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("PrimaryColor", out var color) && color is Color c ? c : Color.Accent;
    }
}
