using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using OMN2.Grids.GPs;
using OMN2.Models;
using OMN2Core.GPX;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.OGrids;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;

namespace OMN2.Map
{
  [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
  [SerializableAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(Namespace = "http://www.topografix.com/GPX/1/1")]
  public class trkseg : TreeViewItemBase
  {
    private bool _isDirty;

    private extensions extensionsField;

    private LineStyle lineStyle;

    private DirtyCollection<Waypoint> trkptField;

    private WpStyle wpStyle;

    private string nameField;

    public trkseg()
    {
      trkptField = new DirtyCollection<Waypoint>();
      trkptField.PropertyChanged += IsDirty_PropertyChanged;
      trkptField.CollectionChanged += TrkptField_CollectionChanged;
      WpStyle = MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
      LineStyle = MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
    }

    [XmlIgnoreAttribute]
    public override DirtyCollection<TreeViewItemBase> Children
    {
      get
      {
        DirtyCollection<TreeViewItemBase> aReturn = new DirtyCollection<TreeViewItemBase>();
        return aReturn;
      }
      set
      {}
    }

    [XmlIgnoreAttribute]
    public override TreeNodeType NodeType
    {
      get
      {
        return TreeNodeType.TrackSeg;
      }
    }

    public override string name
    {
      get
      {
        if (string.IsNullOrEmpty(nameField))
        {
          return "Segment";
        }
        return nameField?.Replace("\n", "").Trim();
      }
      set
      {
        nameField = value;
        IsDirty = true;
        NotifyPropertyChanged("name");
      }
    }
    [XmlIgnoreAttribute]
    public bool IsDirty
    {
      get{ return _isDirty; }
      set
      {
        _isDirty = value;
        if (_isDirty == true)
        {
          NotifyPropertyChanged("IsDirty");
        }
      }
    }
    [XmlIgnoreAttribute]
    public string WpStyleMostCommon
    {
      get
      {
        List<string> tList = new List<string>();
        lock(TrackPoints)
        {
          foreach(Waypoint tWaypoint in TrackPoints)
          {
            tList.Add(tWaypoint.WpStyleName);
          }
        }
        if (tList.Count < 1)
        {
          return "";
        }
        var query = from word in tList
        group  word by word into g
        let count = g.Count()
        orderby count descending
        select new { Value = g.Key, Count = count };

        return query.First().Value;
      }
    }
    [XmlIgnoreAttribute]
    public string LineStyleMostCommon
    {
      get
      {
        List<string> tList = new List<string>();
        lock(TrackPoints)
        {
          foreach(Waypoint tWaypoint in TrackPoints)
          {
            tList.Add(tWaypoint.LineStyleName);
          }
        }
        if (tList.Count < 1)
        {
          return "";
        }
        var query = from word in tList
        group  word by word into g
        let count = g.Count()
        orderby count descending
        select new { Value = g.Key, Count = count };

        return query.First().Value;
      }
    }

    [XmlElementAttribute("trkpt")]
    public DirtyCollection<Waypoint> TrackPoints
    {
      get { return trkptField; }
      set { trkptField = value; }
    }

    public extensions extensions
    {
      get
      {
        return this.extensionsField;
      }
      set
      {
        this.extensionsField = value;
      }
    }
    public bool HasOneOrMoreSelectedTrkPts
    {
      get
      {
        bool aReturn;
        lock(TrackPoints)
        {
          aReturn = TrackPoints.Any(routePoint => routePoint.IsSelected);
        }
        return aReturn;
      }
    }
    [XmlIgnoreAttribute]
    public LineStyle LineStyle
    {
      get
      {
        lock(TrackPoints)
        {
          foreach (Waypoint wp in TrackPoints)
          {
            if (wp.LineStyle != null)
            {
              return wp.LineStyle;
            }
          }
        }
        return lineStyle;
      }
      set
      {
        if (lineStyle == value)
        {
          return;
        }
        this.lineStyle = value;
        this.IsDirty = true;
      }
    }

    [XmlIgnoreAttribute]
    public WpStyle WpStyle
    {
      get
      {
        lock(TrackPoints)
        {
          foreach (Waypoint wp in TrackPoints)
          {
            if (wp.WpStyle != null)
            {
              return wp.WpStyle;
            }
          }
        }
        return this.wpStyle;
      }
      set
      {
        if (wpStyle == value)
        {
          return;
        }
        this.wpStyle = value;
        this.IsDirty = true;
      }
    }
    [XmlIgnoreAttribute]
    public List<string> WpStyles
    {
      get
      {
        HashSet<string> tReturn = new HashSet<string>();
        lock(TrackPoints)
        {
          foreach(Waypoint wp in TrackPoints)
          {
            tReturn.Add(wp.WpStyleName.ToLowerInvariant());
          }
        }
        return tReturn.ToList();
      }
    }
    [XmlIgnoreAttribute]
    public List<string> LineStyles
    {
      get
      {
        HashSet<string> tReturn = new HashSet<string>();
        if (TrackPoints.Count > 1)
        {
          lock(TrackPoints)
          {
            for (int i = 1; i < TrackPoints.Count; i++)
            {
              Waypoint tp = TrackPoints[i];
              tReturn.Add(tp.LineStyleName.ToLowerInvariant());
            }
          }
        }
        return tReturn.ToList();
      }
    }

    [XmlIgnoreAttribute]
    public string TrackPointsCount
    {
      get
      {
        return TrackPoints.Count.ToString();
      }
    }
    public void SetWpStyleExtension(string aStyleName)
    {
      MelvatraStyleXMLHelper.SetStyleExtensionWp(ref this.extensionsField, aStyleName);
    }
    public void SetWpStyle(string aStyleName)
    {
      WpStyle tWpStyle = MelvatraStyleManager.GetWpStyle(aStyleName);
      WpStyle = tWpStyle;
      lock (TrackPoints)
      {
        System.Threading.Tasks.Parallel.ForEach(TrackPoints, (Waypoint waypoint) =>
        {
          waypoint.WpStyle = tWpStyle;
        });
      }
    }
    public void SetLineStyleExtension(string aStyleName)
    {
      MelvatraStyleXMLHelper.SetStyleExtensionLine(ref this.extensionsField, aStyleName);
    }
    public void SetLineStyle(string aStyleName)
    {
      LineStyle tLineStyle = MelvatraStyleManager.GetLineStyle(aStyleName);
      LineStyle = tLineStyle;
      lock (TrackPoints)
      {
        System.Threading.Tasks.Parallel.ForEach(TrackPoints, (Waypoint waypoint) =>
        {
            waypoint.LineStyle = tLineStyle;
        });
      }
      NotifyPropertyChanged("BackgroundBrush");
      NotifyPropertyChanged("ForegroundBrush");
    }
    #region Event Handlers
    void TrkptField_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      IsDirty = true;
      NotifyPropertyChanged("Waypoints");
    }

    void IsDirty_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsDirty")
      {
        IsDirty = true;
      }
      if (e.PropertyName == "IsSelected")
      {
        NotifyPropertyChanged("IsSelected");
      }
    }

    #endregion

    public void AddWaypoint(Waypoint waypoint)
    {
      waypoint.WpStyle = this.WpStyle ?? MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultTkIconStyle);
      waypoint.LineStyle = this.LineStyle ?? MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultTkLineStyle);
      waypoint.Parent = trkptField;
      lock (trkptField)
      {
        trkptField.Add(waypoint);
      }
      StatsReset();
      Track tTrack = GPXManager.GetTrackFromTrackSeg(Id);
      tTrack?.StatsReset();
      GPX tGPX = GPXManager.GetGpxFromId(Id);
      tGPX?.StatsReset();
    }

    public override async Task CalculateStats()
    {
      try
      {
        await CalculateCollectionStats(TrackPoints);
        Track tTrack = GPXManager.GetTrackFromTrackSeg(Id);
        if (tTrack != null)
        {
          tTrack.StatsReset();
        }
        GPX tGPX = GPXManager.GetGpxFromId(Id);
        tGPX?.StatsReset();
      }
      catch (Exception ex)
      {
        throw LoggingHelper.LogException(ex);
      }
    }
    /// <summary>
    /// <para>Reverses trkpts.</para>
    /// <para>Invalidates stats of this and all children.</para>
    /// <para>Recompiles stats stored in this.</para>
    /// </summary>
    public async Task Reverse()
    {
      IsReversed = !IsReversed;
      if ((this.TrackPoints != null) && (TrackPoints.Count > 0))
      {
        TrackPoints.ReverseCollection();
        StatsReset();
        foreach (Waypoint wp in TrackPoints)
        {
          wp.StatsReset();
        }
        await CalculateStats();
      }
    }
    /// <summary>
    /// Return List of pixel points on screen
    /// at adjusted zoom level.
    /// </summary>
    public async Task<List<OPoint>> PixelPointList(int mapTypeId, int maxLevelOfDetail)
    {
      List<OPoint> res = new List<OPoint>();
      foreach (var item in trkptField)
      {
        res.Add(await item.Point(mapTypeId, maxLevelOfDetail));
      }
      return res;
    }

    public override async Task OnJump()
    {
      await base.OnJump();
      await SelectItemAsync();
      if ((this.TrackPoints != null) && (TrackPoints.Count > 0))
      {
        await StaticDataNew.Map.SetCentre(new GPGrid_WGS84(TrackPoints[0].lat, TrackPoints[0].lon), true);
        StaticDataNew.ForceRepaint = true;
      }
    }
  }
}
