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
using Xamarin.Forms;

namespace OMN2.Map {
	[GeneratedCode ( "xsd", "4.0.30319.18020" )]
	[Serializable]
	[DesignerCategory ( "code" )]
	[XmlType ( "trk", Namespace = "http://www.topografix.com/GPX/1/1" )]
	public class Track: TreeViewItemBase {
		public static ItemTappedDelegate ItemTapped;
		bool _showOnMap = true;

		bool _isDirty;

		string cmtField;
		string descField;
		extensions extensionsField;
		LineStyle lineStyle;
		DirtyCollection < link > linkField;
		string nameField;
		string numberField;
		string srcField;
		DirtyCollection < trkseg > trksegField;
		string typeField;
		WpStyle wpStyle;

		public Track ( ) {
			trksegField = new DirtyCollection < trkseg > ( );
			trksegField.PropertyChanged += IsDirty_PropertyChanged;
			trksegField.CollectionChanged += TrksegField_CollectionChanged;


			linkField = new DirtyCollection < link > ( );
			linkField.PropertyChanged += IsDirty_PropertyChanged;

			WpStyle = MelvatraStyleManager.GetWpStyle ( StaticSettings.DefaultTkIconStyle );
			LineStyle = MelvatraStyleManager.GetLineStyle ( StaticSettings.DefaultTkLineStyle );

			CommandItemTapped = new Command ( OnItemTappped );
		}

		void OnItemTappped ( ) {
			ItemTapped?.Invoke ( this );
		}

		[XmlIgnore]
        public override DirtyCollection<TreeViewItemBase> Children {
			get {
                var res = new DirtyCollection<TreeViewItemBase>();
				foreach ( var trk in this.trkseg ) {
					res.Add ( trk );
				}
				return res;
			}
			set {
			}
		}

		[XmlIgnore]
		public bool ShowOnMap {
			get { return _showOnMap; }
			set {
				if ( value == _showOnMap ) return;
				foreach ( var trk in this.trkseg ) {
					trk.ShowOnMap = value;
				}
				_showOnMap = value;
				NotifyPropertyChanged ( "ShowOnMap" );
				StaticDataNew.ForceRepaint = true;
			}
		}

		[XmlIgnore]
		public bool IsDirty { get { return _isDirty; } set { _isDirty = value; if ( _isDirty ) NotifyPropertyChanged ( "IsDirty" ); } }

		[XmlIgnore]
		public string WpStyleMostCommon {
			get {
				List<string> list = new List<string> ();
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						foreach ( Waypoint wp in trkSeg.TrackPoints ) {
							list.Add ( wp.WpStyleName );
						}
					}
				}
				if ( list.Count < 1 ) return "";
				var q = from x in list
						group x by x
							into g
							let count = g.Count ()
							orderby count descending
							select new { Value = g.Key, Count = count };
				return q.First ().Value;
			}
		}

		[XmlIgnore]
		public string LineStyleMostCommon {
			get {
				List<string> list = new List<string> ();
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						foreach ( Waypoint wp in trkSeg.TrackPoints ) {
							list.Add ( wp.LineStyleName );
						}
					}
				}
				if ( list.Count < 1 ) return "";
				var q = from x in list
						group x by x
							into g
							let count = g.Count ()
							orderby count descending
							select new { Value = g.Key, Count = count };
				return q.First ().Value;
			}
		}

		public override TreeNodeType NodeType { get { return TreeNodeType.Track; } }

		public override string name { get { return nameField?.Replace ( "\n", "" ).Trim ( ); } set { nameField = value; IsDirty = true; NotifyPropertyChanged ( "name" ); } }

		public string cmt { get { return cmtField; } set { cmtField = value; } }

		public string desc { get { return descField; } set { descField = value; } }

		public string src { get { return srcField; } set { srcField = value; } }


		[XmlElement ( "link" )]
		public DirtyCollection < link > link {
			get { return this.linkField; }
			set { this.linkField = value; }
		}

		[XmlElement ( DataType = "nonNegativeInteger" )]
		public string number { get { return this.numberField; } set { this.numberField = value; } }

		public string type { get { return this.typeField; } set { this.typeField = value; } }

		public extensions extensions { get { return this.extensionsField; } set { this.extensionsField = value; } }

		[XmlElement ( "trkseg" )]
		public DirtyCollection < trkseg > trkseg {
			get { return this.trksegField; }
			set { this.trksegField = value; }
		}

		public bool HasOneOrMoreSelectedTrkPts {
			get {
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						if ( trkSeg.TrackPoints.Any ( routePoint => routePoint.IsSelected ) ) return true;
					}
				}
				return false;
			}
		}

		[XmlIgnore]
		public LineStyle LineStyle {
			get {
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						foreach ( Waypoint wp in trkSeg.TrackPoints ) {
							if ( wp.LineStyle != null ) return wp.LineStyle;
						}
					}
				}
				return lineStyle;
			}
			set {
				if ( lineStyle == value ) return;
				lineStyle = value;
				IsDirty = true;
			}
		}

		[XmlIgnore]
		public WpStyle WpStyle {
			get {
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						foreach ( Waypoint wp in trkSeg.TrackPoints ) {
							if ( wp.WpStyle != null ) return wp.WpStyle;
						}
					}
				}
				return wpStyle;
			}
			set {
				if ( wpStyle == value ) return;
				wpStyle = value;
				IsDirty = true;
			}
		}

		[XmlIgnore]
		public List < string > WpStyles {
			get {
				HashSet < string > list = new HashSet < string > { };
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						foreach ( Waypoint wp in trkSeg.TrackPoints ) {
							list.Add ( wp.WpStyleName.ToLowerInvariant ( ) );
						}
					}
				}
				return list.ToList ( );
			}
		}

		[XmlIgnore]
		public List < string > LineStyles {
			get {
				HashSet < string > list = new HashSet < string > { };
				foreach ( var trkSeg in trkseg ) {
					lock ( trkSeg.TrackPoints ) {
						if ( trkSeg.TrackPoints.Count > 1 ) {
							for ( var i = 1; i < trkSeg.TrackPoints.Count; i++ ) {
								var tl = trkSeg.TrackPoints[i];
								list.Add ( tl.LineStyleName.ToLowerInvariant ( ) );
							}
						}
					}
				}
				return list.ToList ( );
			}
		}

		[XmlIgnore]
		public string TrackPointsCount {
			get {
				var q = 0;
				foreach ( var t in trkseg ) {
					q += t.TrackPoints.Count;
				}
				return q.ToString ( );
			}
		}

		public void SetWpStyleExtension ( string aStyleName ) {
			MelvatraStyleXMLHelper.SetStyleExtensionWp ( ref this.extensionsField, aStyleName );
		}

		public void SetWpStyle ( string aStyleName ) {
			WpStyle tWpStyle = MelvatraStyleManager.GetWpStyle ( aStyleName );
			WpStyle = tWpStyle;
			foreach ( var trkSeg in trkseg ) {
				trkSeg.WpStyle = tWpStyle;
				lock ( trkSeg.TrackPoints ) {
					Parallel.ForEach ( trkSeg.TrackPoints, tp => { tp.WpStyle = tWpStyle; } );
				}
			}
		}

		public void SetLineStyleExtension ( string aStyleName ) {
			MelvatraStyleXMLHelper.SetStyleExtensionLine ( ref this.extensionsField, aStyleName );
		}

		public void SetLineStyle ( string aStyleName ) {
			LineStyle tLineStyle = MelvatraStyleManager.GetLineStyle ( aStyleName );
			LineStyle = tLineStyle;
			foreach ( var trkSeg in trkseg ) {
				trkSeg.LineStyle = tLineStyle;
				lock ( trkSeg.TrackPoints ) {
					Parallel.ForEach ( trkSeg.TrackPoints, tp => {
						tp.LineStyle = tLineStyle;
					} );
				}
			}
			NotifyPropertyChanged ( "BackgroundBrush" );
			NotifyPropertyChanged ( "ForegroundBrush" );
		}

		private void TrksegField_CollectionChanged ( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e ) {
			IsDirty = true;
			NotifyPropertyChanged ( "Waypoints" );
		}

		void IsDirty_PropertyChanged ( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
			if ( e.PropertyName == "IsDirty" ) IsDirty = true;
			if ( e.PropertyName == "ShowOnMap" ) {
				foreach ( var trk in this.trkseg ) {
					if ( trk.ShowOnMap ) {
						_showOnMap = true;
						NotifyPropertyChanged ( "ShowOnMap" );
						return;
					}
				}

				_showOnMap = false;
				NotifyPropertyChanged ( "ShowOnMap" );
				return;
			}
			if ( e.PropertyName == "IsSelected" ) {
				NotifyPropertyChanged ( "IsSelected" );
			}

			if ( e.PropertyName == "Children" ) {
				NotifyPropertyChanged ( "Children" );
			}
			if ( e.PropertyName == "Waypoints" ) {
				NotifyPropertyChanged ( "Waypoints" );
			}
		}

		public bool ShouldSerializename() {
            return !string.IsNullOrEmpty(name);
        }

        public bool ShouldSerializecmt ( ) {
			return !string.IsNullOrEmpty ( cmt );
		}

		public bool ShouldSerializedesc ( ) {
			return !string.IsNullOrEmpty ( desc );
		}

		public bool ShouldSerializesrc ( ) {
			return !string.IsNullOrEmpty ( src );
		}

		public bool ShouldSerializetype ( ) {
			return !string.IsNullOrEmpty ( type );
		}

		public bool ShouldSerializenumber ( ) {
			return !string.IsNullOrEmpty ( number );
		}

		public async Task < List < OPoint > > PixelPointList (int mapTypeId, int maxLevelOfDetail) {
			var res = new List<OPoint>();
			foreach (var trkseg in this.trkseg)
			{
				res.AddRange (await trkseg.PixelPointList(mapTypeId, maxLevelOfDetail));
			}
			return res;
		}

		public override async Task CalculateStats()
		{
			try
			{
				double tDistance = 0;
				double tHiddenDistance = 0;
				double tMinHeight = double.MaxValue;
				double tMaxHeight = double.MinValue;
				double? tAscent = null;
				double? tDescent = null;
				TimeSpan tTotalEstimatedTime = new TimeSpan();
				double tArea = 0;
				foreach ( var trkseg in this.trkseg ) {
					tDistance += await trkseg.GetTotalDistance();
					tHiddenDistance += await trkseg.GetTotalHiddenDistance();
					tMinHeight = Math.Min ( tMinHeight, await trkseg.GetCumulativeMinHeight() );
					tMaxHeight = Math.Max ( tMaxHeight, await trkseg.GetCumulativeMaxHeight() );
					double? Ascent = await trkseg.GetTotalAscent();
					double? Descent = await trkseg.GetTotalDescent();
					if (tAscent == null && Ascent != null) tAscent = Ascent;
					else tAscent += Ascent ?? 0;
					if (tDescent == null && Descent != null) tDescent = Descent;
					else tDescent += Descent ?? 0;
					tTotalEstimatedTime += await trkseg.GetTotalEstimatedTime ( );
					tArea += await trkseg.GetArea ( );
				}
				_distance = _totalDistance = tDistance;
				_hiddenDistance = _totalHiddenDistance = tHiddenDistance;
				_minHeight = _cumulativeMinHeight = tMinHeight;
				_maxHeight = _cumulativeMaxHeight = tMaxHeight;
				_ascent = _totalAscent = (double)(tAscent == null ? 0 : tAscent);
				_descent = _totalDescent = (double)(tDescent == null ? 0 : tDescent);
				_estimatedTime = _totalEstimatedTime = tTotalEstimatedTime;
				_area = tArea;

				var c = GPXManager.GetGpxFromId(Id);
				if (c != null) c.CalculateStats();
			}
			catch ( Exception ex )
			{
				throw LoggingHelper.LogException ( ex );
			}
		}

		public async Task Reverse ( ) {
			IsReversed = !IsReversed;
			if ( this.trkseg != null && this.trkseg.Count > 0 ) {
				this.trkseg.ReverseCollection ( );
				StatsReset ( );

				foreach ( var trkseg in this.trkseg ) {
					if ( trkseg != null ) await trkseg.Reverse ( );
				}
				await CalculateStats ( );
			}
		}

		public override async Task OnJump ( ) {
			await base.OnJump ( );
			await SelectItemAsync();
			if ( this.trkseg != null && this.trkseg.Count > 0 ) {
				var trkSeg = this.trkseg[0];
				if ( this.trkseg != null && trkSeg.TrackPoints != null && trkSeg.TrackPoints.Count > 0 ) {
					await StaticDataNew.Map.SetCentre ( new GPGrid_WGS84 ( trkSeg.TrackPoints[0].lat, trkSeg.TrackPoints[0].lon ), true );
					StaticDataNew.ForceRepaint = true;
				}
			}
		}
	}
}
