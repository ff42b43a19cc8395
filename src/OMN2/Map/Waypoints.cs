/*
 * Represents a tree node that keeps waypoints in its own child collection under a fixed name and
 * node type; jumping to it selects the node, centres the map on the first waypoint stored for its
 * Id and forces a repaint.
 */
using OMN2.Grids.GPs;
using OMN2Core.GPX;
using OMN3;
using OMN3Core.Utils;

using OMN3.Utils;
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace OMN2.Map
{
	public class Waypoints : TreeViewItemBase
	{
        private DirtyCollection<TreeViewItemBase> _waypoints;

        public override TreeNodeType NodeType
        {
            get
            {
                return TreeNodeType.Waypoints;
            }
        }

        public Waypoints() : base()
        {
            _waypoints = new DirtyCollection<TreeViewItemBase>();
        }
        [XmlIgnore]
		public override DirtyCollection<TreeViewItemBase> Children {
			get
            { return _waypoints; }
			// Assigned values are discarded, so the child collection is never replaced.
			set { }
		}

		public Waypoints(ID aGpxId)
		{
			// Stores the negated GPX id, so GPX id 5 gives node Id -5; OnJump looks up waypoints
			// by this negated Id.
			Id = new ID(-aGpxId.Id);
			_waypoints = new DirtyCollection<TreeViewItemBase>();
		}

		[XmlIgnore]
		public override string name
		{
			get => "Waypoints";
			set { }
		}

		public override async Task OnJump()
		{
			await base.OnJump();

			await SelectItemAsync();

			DirtyCollection<Waypoint> waypoints = GPXManager.GetWaypointsCollection(Id);
			// A missing or empty collection leaves the map where it is.
			if ((waypoints != null) && (waypoints.Count > 0))
			{
				await StaticDataNew.Map.SetCentre(new GPGrid_WGS84(waypoints[0].lat, waypoints[0].lon), true);
				StaticDataNew.ForceRepaint = true;
			}
		}

    }
}
