/*
 * Declares the row types for SQLite tables, each mapped to the table named in its attribute.
 * DbIndex, DbTile and DbTileVersion are keyed by a quad or sub-quad string, DbProcessed by a
 * string key, and DbMapDates by an auto-increment integer. DbTile stores the image bytes alongside
 * version and size; DbTileVersion stores the same key, version and size without the image.
 */
using System;

namespace OMN3Core.DataObject
{
	[SQLite.Table("DbIndex")]
	public class DbIndex
	{
		[SQLite.PrimaryKey]
		public string Quad { get; set; }
		public int Size { get; set; }
		public int MaxVersion { get; set; }
	}

	[SQLite.Table("DbMapDates")]
	public class DbMapDates
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public DateTime Date { get; set; }
	}

	[SQLite.Table("DbProcessed")]
	public class DbProcessed
	{
		[SQLite.PrimaryKey]
		public string Key { get; set; }
		public string Value { get; set; }
	}

	[SQLite.Table("DbTile")]
	public class DbTile
	{
		[SQLite.PrimaryKey]
		public string SubQuad { get; set; }
		/// <summary>
		/// Version and Processed are unsigned 16-bit values, so each ranges from 0 to 65535.
		/// </summary>
		public UInt16 Version { get; set; }
		public UInt16 Processed { get; set; }
		public int Size { get; set; }
		public byte[] Image { get; set; }
	}

	[SQLite.Table("DbTileVersion")]
	public class DbTileVersion
	{
		[SQLite.PrimaryKey]
		public string SubQuad { get; set; }
		public UInt16 Version { get; set; }
		public int Size { get; set; }
	}
}
