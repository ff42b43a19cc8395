// Stand-in for Syncfusion SfDataGrid: the rows the grid has generated.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>The generated rows: the header row (index 0) and one row per record.</summary>
    public class RowGenerator
    {
        internal RowGenerator()
        {
        }

        public List<DataRowBase> Items { get; } = new List<DataRowBase>();
    }

    public class DataRowBase
    {
        /// <summary>The view of the whole row (its background colour is the row's colour).</summary>
        internal readonly VirtualizingCellsControl WholeRowElement = new VirtualizingCellsControl();

        internal DataRowBase(int rowIndex)
        {
            RowIndex = rowIndex;
        }

        public int RowIndex { get; }
    }

    /// <summary>The view that holds a row's cells.</summary>
    public class VirtualizingCellsControl : View
    {
    }
}
