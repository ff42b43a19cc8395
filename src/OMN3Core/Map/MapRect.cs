/*
 * Keeps a view window over a tiled map: a source-pixel rectangle at one level of detail and map
 * type, a zoom, and the size of the pixel buffer it is drawn into. It converts points between
 * buffer pixels (SKPoint), source pixels (OPoint) and WGS84 latitude/longitude, using TileSystem
 * for the projection and for rescaling between levels of detail. SetLocation, SetCentre,
 * SetMapTypeId and Set position the view. Zoom, Move and SetBufferSize adjust it through
 * RebuildRect, which steps the level of detail until the zoom lies in a working band and then
 * re-centres the rectangle. Every member logs exceptions through LoggingHelper and rethrows,
 * except the Zoom setter.
 */
using System;
using OMN3.Map;
using OMN2.Grids.GPs;
using OMN3Core.OGrids;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;
using OMN3Core.Interfaces;
using OMN3;
using Microsoft.Extensions.DependencyInjection;
using omn3Functions.Shared.Suppot.Utils;
using Microsoft.MapPoint;
using TelreTra.OGrids;

namespace OMN3Core.Map
{
    public class MapRect
    {
        private const float minZoom = 0.4f;
        /// <summary>
        /// Not read anywhere in this class; only minZoom takes part in SetLocation.
        /// </summary>
        private const float maxZoom = 3f;
        private readonly IMapTypeService _mapTypeService;

        /// <summary>
        /// Visible map area in source pixels at LevelOfDetail. Its size is always BufferWidth/zoom
        /// by BufferHeight/zoom, truncated to int.
        /// </summary>
        private OPointRect _map;
        /// <summary>
        /// Buffer pixels per source pixel. RebuildRect keeps it between 0.95 and 2.0 whenever the
        /// level of detail can still move; SetLocation stores it without that normalisation.
        /// </summary>
        private float _zoom;

        /// <summary>
        /// Never assigned in this class, so GetCentre compares against the type's default value.
        /// </summary>
        private OPoint emptyPoint;


        /// <summary>
        /// Parameterless constructor assigns _mapTypeService from the global ServiceProvider.
        /// </summary>
        public MapRect()
        {
            // The rect and zoom are given values only by SetLocation, Set or RebuildRect, so one
            // of these must run before any conversion is used.
            try
            {
                // Retrieve the IMapTypeService from the ServiceProvider
                _mapTypeService = Startup.ServiceProvider.GetService<IMapTypeService>();
                BufferWidth = 100;
                BufferHeight = 100;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        /// <summary>
        /// Width of the pixel buffer to draw in.
        /// </summary>
        public int BufferWidth { get; private set; }

        /// <summary>
        /// Height of the pixel buffer to draw in.
        /// </summary>
        public int BufferHeight { get; private set; }

        /// <summary>
        /// Zoom to be applied when rendering map - takes map scale into account.
        /// </summary>
        public float AbsoluteZoom
        {
            get
            {
                try
                {
                    // Scales zoom down by a factor of two for each level below the maximum. For
                    // example, MaxLevelOfDetail 18, LevelOfDetail 16 and zoom 1.5 give 1.5/4 =
                    // 0.375.
                    int i = MaxLevelOfDetail - LevelOfDetail;
                    double d2 = 1.0 / Math.Pow(2.0, i);
                    double d = (this._zoom * d2);
                    return (float)d;
                }
                catch (Exception ex)
                {
                    throw LoggingHelper.LogException(ex);
                }
            }
        }

        private OPoint CentrePoint
        {
            get
            {
                _ = _map;
                return _map.Centre();
            }
        }

        public float Zoom
        {
            get { return _zoom; }
            set
            {
                try
                {
                    // The new value goes through RebuildRect, so a zoom of 2.5 at LevelOfDetail 15
                    // comes back as 1.25 at level 16.
                    _zoom = value;
                    RebuildRect(CentrePoint);
                }
                catch (Exception ex)
                {
                    // Unlike the other members, errors here are logged but not rethrown.
                    LoggingHelper.LogException(ex);
                }
            }
        }

        /// <summary>
        /// integer level of detail underlying tileset - depends on maptype.
        /// </summary>
        public int LevelOfDetail { get; private set; }

        /// <summary>
        /// integer max level of detail 
        /// </summary>
        public int MaxLevelOfDetail { get; private set; }

        /// <summary>
        /// integer map type 
        /// </summary>
        public int MapTypeId { get; private set; }

        /// <summary>
        /// Map source coordinate rect retained as doubles
        /// N.B. Transfer functions work in source pixels based in LevelOfDetail.
        /// </summary>
        public OPointRect Map
        {
            get { return _map; }
        }


        public async Task<OMN3.Map.Location> GetLocation()
        {
            try
            {
                wgs84Pt pt = await GetCentreWGS84Pt();
                // Bundles the current centre, type, zoom and level so that SetLocation can restore
                // this view later.
                return new OMN3.Map.Location(pt, MapTypeId, Zoom, LevelOfDetail);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }



        public async Task SetLocation(OMN3.Map.Location value)
        {
            try
            {
                MapTypeId = value.MapTypeId;
                // The maximum must be fetched before the clamps below, and MapTypeId and
                // LevelOfDetail must be set before WGS84PtToOPoint, which projects with them.
                MaxLevelOfDetail = await _mapTypeService.MaxZoomAsync(MapTypeId);
                LevelOfDetail = value.LevelOfDetail;
                if (LevelOfDetail > MaxLevelOfDetail) LevelOfDetail = MaxLevelOfDetail;
                // A level of 0 or below is treated as unset and replaced with the maximum detail,
                // not with 1.
                if (LevelOfDetail < 1) LevelOfDetail = MaxLevelOfDetail;
                // A zoom whose magnitude is under 0.4 (including 0) is replaced by 1. Larger
                // values are kept as given and are not brought into the RebuildRect band.
                this._zoom = Math.Abs(value.Zoom) < minZoom ? 1 : value.Zoom;
                OPoint ptc = await WGS84PtToOPoint(value.WGS84Pt);
                // The rectangle is centred on the projected point. For example, a 100x100 buffer
                // at zoom 2 covers 50x50 source pixels.
                this._map = new OPointRect(ptc, (int)(BufferWidth / _zoom), (int)(BufferHeight / _zoom));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task SetMapTypeId(int value)
        {
            try
            {
                // reset any lingering grabs from the cache queue
                if (MapTypeId != value) OMN3.Startup.ServiceProvider.GetService<ITileCacheService>().Cancel();
                // The centre is read while MapTypeId still holds the old type, so the same
                // geographic point is reprojected for the new type.
                OMN3.Map.Location loc = new OMN3.Map.Location(await GetCentreWGS84Pt(), value);
                await SetLocation(loc);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<GPGrid_WGS84> GetCentre()
        {
            try
            {
                // Returns null for a view whose centre still equals the unassigned emptyPoint.
                if (!CentrePoint.Equals(emptyPoint))
                {
                    GPGrid_WGS84 pt = await OPointToWGS84(CentrePoint);
                    return pt;
                }
                else return null;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task SetCentre(GPGrid_WGS84 value)
        {
            try
            {
                // wgs84Pt takes longitude first, while GPGrid_WGS84 is built latitude first. This
                // class keeps that order throughout.
                wgs84Pt pt = new wgs84Pt(value.longitudeValue, value.latitudeValue);
                OMN3.Map.Location loc = new OMN3.Map.Location(pt, this.MapTypeId, this._zoom, this.LevelOfDetail);
                await SetLocation(loc);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<wgs84Pt> GetCentreWGS84Pt()
        {
            try
            {
                wgs84Pt pt = await OPointToWGS84Pt(CentrePoint);
                return pt;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task SetCentreWGS84Pt(wgs84Pt value)
        {
            try
            {
                OMN3.Map.Location loc = new OMN3.Map.Location(value, MapTypeId, this._zoom, this.LevelOfDetail);
                await SetLocation(loc);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<SKPoint> WGS84PtToSkPoint(wgs84Pt wgs84Pt)
        {
            try
            {
                OPoint ptbase = await TileSystem.LatLongToPixelXY(wgs84Pt.lat, wgs84Pt.lon, LevelOfDetail, MapTypeId);

                // Subtracts the rectangle origin, then divides by source pixels per buffer pixel.
                // For example, Left 1000, Width 50 and BufferWidth 100 give 0.5, so X 1010 maps to
                // 10/0.5 = 20.
                float x = (ptbase.X - this._map.Left) / (this._map.Width / this.BufferWidth);
                float y = (ptbase.Y - this._map.Top) / (this._map.Height / this.BufferHeight);
                // Rounded to whole buffer pixels even though SKPoint holds floats.
                return new SKPoint((int)Math.Round(x), (int)Math.Round(y));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<OPoint> WGS84PtToOPoint(wgs84Pt wgs84Pt)
        {
            try
            {
                // Projects to source pixels at the current level and map type, without any buffer
                // offset.
                OPoint ptbase = await TileSystem.LatLongToPixelXY(wgs84Pt.lat, wgs84Pt.lon, LevelOfDetail, MapTypeId);
                return ptbase;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }


        private async Task<SKPoint> WGS84ToSKPoint(GPGrid_WGS84 wgs84)
        {
            try
            {
                // Same mapping as WGS84PtToSkPoint, but for a GPGrid_WGS84 input, whose fields are
                // passed latitude first.
                OPoint ptbase = await TileSystem.LatLongToPixelXY(wgs84.latitudeValue, wgs84.longitudeValue, LevelOfDetail, MapTypeId);

                float x = (ptbase.X - this._map.Left) / (this._map.Width / this.BufferWidth);
                float y = (ptbase.Y - this._map.Top) / (this._map.Height / this.BufferHeight);
                return new SKPoint((int)Math.Round(x), (int)Math.Round(y));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<OPoint> WGS84ToOPoint(GPGrid_WGS84 wgs84)
        {
            try
            {
                OPoint ptbase = await TileSystem.LatLongToPixelXY(wgs84.latitudeValue, wgs84.longitudeValue, LevelOfDetail, MapTypeId);
                return ptbase;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }
        #region Conversions - wgs84 | OPoint.  Skpoint

        public async Task<GPGrid_WGS84> SKPointToWGS84(SKPoint skpoint)
        {
            try
            {
                // Goes through SKPointToOPoint, so the result depends on the current rectangle and
                // level of detail.
                OPoint ptc = SKPointToOPoint(skpoint);
                wgs84Pt pt = await TileSystem.PixelXYToLatLong(ptc);
                return new GPGrid_WGS84(pt.lat, pt.lon);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<wgs84Pt> SKPointToWGS84Pt(SKPoint skpoint)
        {
            try
            {
                // Exact inverse of the buffer mapping in WGS84PtToSkPoint, apart from that
                // method's rounding.
                OPoint ptc = SKPointToOPoint(skpoint);
                var pt = await OPointToWGS84Pt(ptc);
                return pt;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public wgs84Pt WGS84ToWGS84Pt(GPGrid_WGS84 wgs84)
        {
            try
            {
                return new wgs84Pt(wgs84.longitudeValue, wgs84.latitudeValue);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<GPGrid_WGS84> OPointToWGS84(OPoint point)
        {
            try
            {
                wgs84Pt pt = await TileSystem.PixelXYToLatLong(point);
                return new GPGrid_WGS84(pt.lat, pt.lon);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public static async Task<wgs84Pt> OPointToWGS84Pt(OPoint point)
        {
            try
            {
                wgs84Pt pt = await TileSystem.PixelXYToLatLong(point);
                // Only the point is passed to the projection, so the point's own MapTypeId and
                // LevelOfDetail decide the result. This is also why the method can be static.
                return new wgs84Pt(pt.lon, pt.lat);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public OPoint SKPointToOPoint(in SKPoint skPoint)
        {
            try
            {
                // Multiplies by source pixels per buffer pixel, then adds the origin. Continuing
                // the example above, buffer X 20 gives 20*0.5+1000 = 1010.
                float x = skPoint.X * (this._map.Width / this.BufferWidth) + this._map.Left;
                float y = skPoint.Y * (this._map.Height / this.BufferHeight) + this._map.Top;

                // The point is tagged with the current type and level so that later conversions
                // know its scale.
                OPoint pt = new OPoint(x, y, MapTypeId, LevelOfDetail);

                return pt;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public OPoint SKPointToMaxLevelOfDetailOPoint(in SKPoint skPoint)
        {
            try
            {
                float x = skPoint.X * (_map.Width / this.BufferWidth) + _map.Left;
                float y = skPoint.Y * (_map.Height / this.BufferHeight) + _map.Top;
                // After mapping to source pixels at LevelOfDetail, the coordinates are rescaled to
                // MaxLevelOfDetail. The point is tagged with that level, so the result does not
                // depend on the current level.
                TileSystem.ConvertBetweenLevelsOfDetail(LevelOfDetail, MaxLevelOfDetail,
                                                        x, y, out var destx, out var desty);
                OPoint pt = new OPoint((float)destx, (float)desty, MapTypeId, MaxLevelOfDetail);
                return pt;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public async Task<SKPoint> OPointToSkPoint(OPoint point)
        {
            try
            {
                // Pixel coordinates can only be rescaled directly within one map type. A point
                // from another type round-trips through WGS84 instead.
                if (point.MapTypeId == MapTypeId)
                {
                    int q1 = point.LevelOfDetail;
                    int q2 = LevelOfDetail;
                    double p1 = point.X;
                    double p2 = point.Y;
                    // Brings a point stored at any level onto the current level before the buffer
                    // mapping.
                    TileSystem.ConvertBetweenLevelsOfDetail(q1, q2, p1, p2, out var p1a, out var p2a);

                    double x = (p1a - this._map.Left) / (this._map.Width / this.BufferWidth);
                    double y = (p2a - this._map.Top) / (this._map.Height / this.BufferHeight);
                    return new SKPoint((int)Math.Round(x), (int)Math.Round(y));
                }
                else
                {
                    wgs84Pt pt = await OPointToWGS84Pt(point);
                    SKPoint pt2 = await WGS84PtToSkPoint(pt);
                    return pt2;
                }
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public int SKPixelsToPointPixels(int pix)
        {
            try
            {
                // Equivalent to pix/zoom*2^(MaxLevelOfDetail-LevelOfDetail), truncated. For
                // example, 30 buffer pixels at AbsoluteZoom 0.375 give 80.
                return (int)(pix / this.AbsoluteZoom);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        #endregion

        public async Task Set(MapRect aRect)
        {
            try
            {
                // LevelOfDetail must be copied before RebuildRect, which reads it as the level of
                // the incoming centre point. The buffer size is not copied, so the rectangle is
                // resized for this buffer.
                _zoom = aRect.Zoom;
                LevelOfDetail = aRect.LevelOfDetail;
                MapTypeId = aRect.MapTypeId;
                MaxLevelOfDetail = await _mapTypeService.MaxZoomAsync(MapTypeId);
                RebuildRect(aRect.CentrePoint);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        private void RebuildRect(OPoint pt)
        {
            try
            {
                // Only the second pair of assignments takes effect. The loop keeps the zoom
                // between 0.95 and 2.0.
                double termin = 1.0;
                double Narrow = 0.5;
                termin = 2.0;
                Narrow = 0.95;

                int startlod = LevelOfDetail;

                // Each step moves one level and halves or doubles the zoom to keep the same scale.
                // For example, level 15 at zoom 4.5 becomes level 16 at 2.25, then level 17 at
                // 1.125. The loop also stops when level 1 or MaxLevelOfDetail blocks the step.
                while ((this._zoom < Narrow) || (this._zoom > termin))
                {
                    int ptlod = LevelOfDetail;
                    if ((this._zoom > termin) && (LevelOfDetail < MaxLevelOfDetail)) LevelOfDetail++;
                    else if ((this._zoom < Narrow) && (LevelOfDetail > 1)) LevelOfDetail--;
                    if (ptlod == LevelOfDetail) break;
                    float scaleFactor = (float)Math.Pow(2, (ptlod - LevelOfDetail));
                    _zoom = _zoom * scaleFactor;
                }

                int destlod = LevelOfDetail;

                // The pt argument must be expressed at the level in force on entry. Here it is
                // rescaled to the level chosen by the loop.
                TileSystem.ConvertBetweenLevelsOfDetail(startlod, destlod, pt.X, pt.Y,out var pt_x, out var pt_y);
                // At zoom 1.125 a 100-pixel buffer covers (int)(100/1.125) = 88 source pixels.
                _map = new OPointRect(new OPoint((float)pt_x, (float)pt_y, this.MapTypeId, LevelOfDetail),
                                      (int)(BufferWidth / _zoom), (int)(BufferHeight / _zoom));
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public bool SetBufferSize(int w, int h)
        {
            try
            {
                // Returns false, without rebuilding, when the size is unchanged. Callers can use
                // the result to decide whether to redraw.
                if ((BufferWidth == w) && (BufferHeight == h)) return false;
                BufferWidth = w;
                BufferHeight = h;
                RebuildRect(CentrePoint);
                return true;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public void AlterZoom(float alter)
        {
            try
            {
                // Goes through the Zoom setter, so the rect is rebuilt and any failure is logged
                // rather than thrown.
                Zoom *= alter;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public void AddZoom(float alter)
        {
            try
            {
                var z = Zoom + alter;
                Zoom = z;
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public void Move(float x, float y)
        {
            try
            {
                // The offset is applied in the rectangle's own units. The rebuild then re-centres
                // and resizes the rectangle from the buffer and zoom.
                _map.Move(x, y);
                RebuildRect(CentrePoint);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public bool Contains(MapRect aMapRect)
        {
            try
            {
                if (MapTypeId != aMapRect.MapTypeId) return false;
                if (LevelOfDetail != aMapRect.LevelOfDetail) return false;
                // Views with different zooms never contain each other, even when their areas nest,
                // because the float zoom is compared exactly.
                if (_zoom != aMapRect._zoom) return false;

                return _map.contains(aMapRect.Map);

            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public SKRect RenderQuad(string aQuad)
        {
            try
            {
                OTile t = TileSystem.QuadKeyToTileXY(aQuad);                  //we do not use LOD as we use either both top and bottom - or neither - never just one.
                // Tile X times 256 is the tile's source-pixel origin. Offsetting by the rect and
                // scaling by zoom gives buffer pixels. For example, tile X 40, Left 10200 and zoom
                // 1.125 give left (10240-10200)*1.125 = 45 and right 296*1.125 = 333.
                int leftT = (int)((t.X * 256f - this._map.Left) * this._zoom);
                int topT = (int)((t.Y * 256f - this._map.Top) * this._zoom);
                int rightT = (int)((t.X * 256f - this._map.Left + 256f) * this._zoom);
                int bottomT = (int)((t.Y * 256f - this._map.Top + 256f) * this._zoom);
                return new SKRect(leftT, topT, rightT, bottomT);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }

        public List<string> Quads(out OPointRect map)
        {
            try
            {
                // Hands back the rect the quad list was computed from, so the caller can pair each
                // tile with that view.
                map = _map;
                // Bounds are passed in the order left, bottom, right, top, each truncated to int.
                return TileSystem.Quads(MapTypeId, LevelOfDetail, (int)_map.Left, (int)_map.Bottom, (int)_map.Right, (int)_map.Top);
            }
            catch (Exception ex)
            {
                throw LoggingHelper.LogException(ex);
            }
        }


    }
}
