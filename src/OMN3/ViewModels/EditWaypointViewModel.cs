using OMN2.Map;
using OMN3.Utils;

namespace OMN3.ViewModels
{
    /// <summary>
    /// Name, comment and description of the one selected waypoint, for the edit waypoint page.
    /// A change marks the waypoint dirty, so the auto-save stores its GPX file; with no single
    /// waypoint selected the fields are empty and changes are ignored.
    /// </summary>
    public class EditWaypointViewModel : BaseViewModel
    {
        public EditWaypointViewModel()
        {
            GPXManager.GPXSelectionEventUpdate += () =>
            {
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(Comment));
                RaisePropertyChanged(nameof(Desc));
            };
        }

        private static Waypoint SelectedWaypoint => GPXManager.JustOneWaypointsSelected() ? GPXManager.GetOneSelectedWaypoint() : null;

        public string Name
        {
            get => SelectedWaypoint?.name ?? "";
            set
            {
                var wp = SelectedWaypoint;
                if (wp == null || wp.name == value)
                    return;
                wp.name = value;
                Changed();
            }
        }

        public string Comment
        {
            get => SelectedWaypoint?.cmt ?? "";
            set
            {
                var wp = SelectedWaypoint;
                if (wp == null || wp.cmt == value)
                    return;
                wp.cmt = value;
                Changed();
            }
        }

        public string Desc
        {
            get => SelectedWaypoint?.desc ?? "";
            set
            {
                var wp = SelectedWaypoint;
                if (wp == null || wp.desc == value)
                    return;
                wp.desc = value;
                Changed();
            }
        }

        private void Changed([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            RaisePropertyChanged(propertyName);
            // The waypoint's name and comment are drawn on the map.
            StaticDataNew.ForceRepaint = true;
        }
    }
}
