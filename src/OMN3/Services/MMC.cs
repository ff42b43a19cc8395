/*
 * Keeps map view state in memory: the centre, map type id and location sit in private fields that
 * the async interface methods read and write. These methods contain no await, so their tasks
 * complete synchronously. Centring on a track goes through the shared map in StaticDataNew and
 * then flags a repaint.
 */
using System.Threading.Tasks;
using OMN2.Grids.GPs;
using OMN2.Map;
using OMN3.Map;
using OMN3.Utils;

namespace OMN3.Services;

public class MMC : OMN3Core.Interfaces.IMMC
{
  private GPGrid_WGS84 centre;
  private int mapTypeId;

  public int DisplayOrientation { get; private set; }

  public async Task<GPGrid_WGS84> GetCentreAsync()
  {
    return centre;
  }

  public async Task SetCentre(GPGrid_WGS84 value, bool SetGPSCentreOff = true)
  {
    centre = value;
  }

  public float Zoom { get; set; }

  public int MapTypeId => mapTypeId;

  public async Task SetMapTypeId(int value)
  {
    mapTypeId = value;
  }

  public Waypoint CentreWP { get => null; }

  public async Task SetCentreWP(Waypoint value, bool SetGPSCentreOff = true)
  {
  }

  public bool Locked { get; set; }

  private OMN3.Map.Location location;

  public async Task<Location> GetLocation()
  {
    return location;
  }

  public async Task SetLocation(Location location)
  {
    this.location = location;
  }

  public event System.EventHandler LockedMapTouched;

  public async Task AddWaypointAsync(GPGrid_WGS84 wGS84)
  {
  }

  public async Task CentreOnGpx(GPX aGpx)
  {
    // A null track returns here, before the repaint flag is set.
    if (aGpx == null) return;

    // Errors from reading the start point or setting the centre are swallowed, so the repaint
    // request below still runs.
    try
    {
      var gpx2centre = aGpx.Start();
      if (gpx2centre != null)
      {
        // The centre is set on StaticDataNew.Map, not on this instance's centre field.
        await StaticDataNew.Map.SetCentreWP(gpx2centre);
      }
    }
    catch (System.Exception)
    {
    }

    StaticDataNew.ForceRepaint = true;
    return;
  }

  public async Task ChangeMap(int mtzi)
  {
  }

  public int Rotation()
  {
    // The result is fixed at -1; no state feeds it.
    var orientation = -1;

    return orientation;
  }

  public void SpeedRender(bool forceRedraw = true)
  {
  }
}
