using System;
using System.Collections.Generic;

namespace OMN2.Grids.GPs
{
	/// <summary>
	///   Generates a specific grid projection from a known type or datum
	/// </summary>
	public abstract class GPFactory
	{

		/// <summary>
		/// Two lookups share the same factory instances: one keyed by concrete type, one by datum,
		/// so each type must report a datum no other type uses.
		/// </summary>
		static readonly Dictionary<Type, GPFactory> typeDicts = new Dictionary<Type, GPFactory>();
		static readonly Dictionary<GPDatum, GPFactory> typeFromDatumDicts = new Dictionary<GPDatum, GPFactory>();


		/// <summary>
		/// Registration happens once in the static constructor; a type missing from this list makes
		/// both build methods return null for it.
		/// </summary>
		static GPFactory()
		{
			AddType<GPGrid_Lambert93>();
			AddType<GPGrid_NatGridUK>();
			AddType<GPGrid_OSGB>();
			AddType<GPGrid_OSGBLatLon>();
			AddType<GPGrid_OSI>();
			AddType<GPGrid_OSILatLon>();
			AddType<GPGrid_OSINatGrid>();
			AddType<GPGrid_UTM>();
			AddType<GPGrid_WGS84>();
			AddType<GPGrid_SpherMerc>();

		}

		/// <summary>
		///   Add a specific grid projection to factory construction
		/// </summary>
		public static void AddType<T>() where T : IGP, new()
		{
			var model = new T();
			var factory = new GPFactory<T>();
			// Dictionary.Add throws on a duplicate key, so registering a type twice, or two types
			// with the same datum, fails the static constructor.
			typeDicts.Add(typeof(T), factory);
			typeFromDatumDicts.Add(model.Datum(), factory);
		}

		/// <summary>
		///   Create a specific grid projection by datum (see GPDatum).
		/// </summary>
		public static IGP BuildFromDatum(GPDatum datum)
		{
			if (typeFromDatumDicts.ContainsKey(datum))
			{
				var factory = typeFromDatumDicts[datum];
				return factory.Build();
			}

			// Unknown datums give null rather than throwing, so callers must check.
			return null;
		}

		/// <summary>
		///   Create a specific grid projection by the type of an example.
		/// </summary>
		public static IGP BuildFromGP(IGP model)
		{
			Type modelType = model.GetType();

			if (typeDicts.ContainsKey(modelType))
			{
				var factory = typeDicts[modelType];
				return factory.Build();
			}

			return null;
		}

		public abstract IGP Build();
	}

	/// <summary>
	///   Generic version of GPFactory, for adding type information via reflection
	/// </summary>
	public class GPFactory<T> : GPFactory where T : IGP, new()
	{
		public override IGP Build()
		{
			return new T();
		}
	}
}
