/*
 * Realm-stored trackpoint holding position, altitude, heading, speed, accuracy figures, a name, a
 * count and a timestamp. Each property reads and writes Realm storage once the object is managed
 * and a private backing field before that, raising PropertyChanged only on the unmanaged path. The
 * nested helper creates instances and copies the backing-field values into storage; it reports no
 * primary key.
 */
using System;
using Realms;

namespace OMN3Core.DataObject
{
    /// <summary>
    /// Preserve keeps all members from being stripped by the linker; the helper type named here is
    /// the one Realm uses to create and copy instances.
    /// </summary>
    [Preserve (AllMembers = true)]
    [Woven (typeof(RealmTrackpoint.RealmHelper))]
    public  class RealmTrackpoint : RealmObject
    {

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper ()
            {
            }

            /// <summary>
            /// Each assignment goes through the property setter, so a managed instance stores the
            /// field value in Realm. With skipDefaults true, fields still at their default are not
            /// written, e.g. a _speed of 0.0 leaves the stored Speed untouched while 1.5 is
            /// written.
            /// </summary>
            [Preserve]
            public void CopyToRealm (RealmObject instance, bool update, bool skipDefaults)
            {
                var typedInstance = (RealmTrackpoint)instance;
                if (!skipDefaults || typedInstance._count != default (int)) {
                    typedInstance.Count = typedInstance._count;
                }
                if (!skipDefaults || typedInstance._name != default (string)) {
                    typedInstance.Name = typedInstance._name;
                }
                if (!skipDefaults || typedInstance._accuracy != default (double)) {
                    typedInstance.Accuracy = typedInstance._accuracy;
                }
                if (!skipDefaults || typedInstance._altitude != default (double)) {
                    typedInstance.Altitude = typedInstance._altitude;
                }
                if (!skipDefaults || typedInstance._heading != default (double)) {
                    typedInstance.Heading = typedInstance._heading;
                }
                if (!skipDefaults || typedInstance._latitude != default (double)) {
                    typedInstance.Latitude = typedInstance._latitude;
                }
                if (!skipDefaults || typedInstance._longitude != default (double)) {
                    typedInstance.Longitude = typedInstance._longitude;
                }
                if (!skipDefaults || typedInstance._speed != default (double)) {
                    typedInstance.Speed = typedInstance._speed;
                }
                // Timestamp is written whatever skipDefaults says, so a default DateTimeOffset is
                // stored as well.
                typedInstance.Timestamp = typedInstance._timestamp;
                if (!skipDefaults || typedInstance._altitudeAccuracy != default (double)) {
                    typedInstance.AltitudeAccuracy = typedInstance._altitudeAccuracy;
                }
            }

            /// <summary>
            /// Gives Realm a fresh unmanaged instance of this type.
            /// </summary>
            public RealmObject CreateInstance ()
            {
                return new RealmTrackpoint ();
            }

            /// <summary>
            /// Returning false with a null value tells Realm this type has no primary key.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue (RealmObject instance, out object value)
            {
                value = null;
                return false;
            }
        }
        [Preserve]
        public RealmTrackpoint ()
        {
        }


		/// <summary>
		/// Managed instances read and write the Realm column named Count; unmanaged ones use _count
		/// and notify listeners on set. The other properties follow the same pattern with their own
		/// column names.
		/// </summary>
		[Preserve]
		[WovenProperty]
		public int Count {
			get {
				if (IsManaged) {
					return GetRealmIntegerValue<int> ("Count");
				} else {
					return _count;
				}
			}
			set {
				if (!IsManaged) {
					this._count = value;
					RaisePropertyChanged ("Count");
					return;
				}
				SetRealmIntegerValue<int> ("Count", value);
			}
		}

		/// <summary>
		/// Holds the value only while the object is unmanaged; CopyToRealm reads it when the object
		/// is stored.
		/// </summary>
		int _count
		;

		[Preserve]
		[WovenProperty]
		public string Name {
			get {
				if (IsManaged) {
					return GetStringValue ("Name");
				} else {
					return _name;
				}
			}
			set {
				if (!IsManaged) {
					this._name = value;
					RaisePropertyChanged ("Name");
					return;
				}
				SetStringValue ("Name", value);
			}
		}

		string _name
		;

		[Preserve]
		[WovenProperty]
		public double Accuracy {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Accuracy");
				} else {
					return _accuracy;
				}
			}
			set {
				if (!IsManaged) {
					this._accuracy = value;
					RaisePropertyChanged ("Accuracy");
					return;
				}
				SetDoubleValue ("Accuracy", value);
			}
		}

		double _accuracy
		;

		[Preserve]
		[WovenProperty]
		public double Altitude {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Altitude");
				} else {
					return _altitude;
				}
			}
			set {
				if (!IsManaged) {
					this._altitude = value;
					RaisePropertyChanged ("Altitude");
					return;
				}
				SetDoubleValue ("Altitude", value);
			}
		}

		double _altitude
		;

		[Preserve]
		[WovenProperty]
		public double Heading {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Heading");
				} else {
					return _heading;
				}
			}
			set {
				if (!IsManaged) {
					this._heading = value;
					RaisePropertyChanged ("Heading");
					return;
				}
				SetDoubleValue ("Heading", value);
			}
		}

		double _heading
		;

		[Preserve]
		[WovenProperty]
		public double Latitude {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Latitude");
				} else {
					return _latitude;
				}
			}
			set {
				if (!IsManaged) {
					this._latitude = value;
					RaisePropertyChanged ("Latitude");
					return;
				}
				SetDoubleValue ("Latitude", value);
			}
		}

		double _latitude
		;

		[Preserve]
		[WovenProperty]
		public double Longitude {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Longitude");
				} else {
					return _longitude;
				}
			}
			set {
				if (!IsManaged) {
					this._longitude = value;
					RaisePropertyChanged ("Longitude");
					return;
				}
				SetDoubleValue ("Longitude", value);
			}
		}

		double _longitude
		;

		[Preserve]
		[WovenProperty]
		public double Speed {
			get {
				if (IsManaged) {
					return GetDoubleValue ("Speed");
				} else {
					return _speed;
				}
			}
			set {
				if (!IsManaged) {
					this._speed = value;
					RaisePropertyChanged ("Speed");
					return;
				}
				SetDoubleValue ("Speed", value);
			}
		}

		double _speed
		;

		/// <summary>
		/// Stored as a DateTimeOffset column; this is the one property CopyToRealm copies without
		/// the default check.
		/// </summary>
		[Preserve]
		[WovenProperty]
		public DateTimeOffset Timestamp {
			get {
				if (IsManaged) {
					return GetDateTimeOffsetValue ("Timestamp");
				} else {
					return _timestamp;
				}
			}
			set {
				if (!IsManaged) {
					this._timestamp = value;
					RaisePropertyChanged ("Timestamp");
					return;
				}
				SetDateTimeOffsetValue ("Timestamp", value);
			}
		}

		DateTimeOffset _timestamp
		;

		[Preserve]
		[WovenProperty]
		public double AltitudeAccuracy {
			get {
				if (IsManaged) {
					return GetDoubleValue ("AltitudeAccuracy");
				} else {
					return _altitudeAccuracy;
				}
			}
			set {
				if (!IsManaged) {
					this._altitudeAccuracy = value;
					RaisePropertyChanged ("AltitudeAccuracy");
					return;
				}
				SetDoubleValue ("AltitudeAccuracy", value);
			}
		}

		double _altitudeAccuracy
		;

    }
}
