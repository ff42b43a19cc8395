/*
 * Holds a bindable list of table columns, each pairing header text with a data field name;
 * assigning Columns goes through SetProperty.
 */
using System.Collections.Generic;

namespace OMN3.ViewModels
{
    public class ColumnConfig : BaseViewModel
    {
		IEnumerable<Column> _Columns;
		public IEnumerable<Column> Columns
		{
			get { return _Columns; }
			set { SetProperty(ref _Columns, value); }
		}
	}


	public class Column
	{
		public string Header
		{
			get;
			set;
		}
		public string DataField
		{
			get;
			set;

		}

	}
}
