// Stand-in for Syncfusion SfDataGrid: the grid's columns.
using System.Collections.ObjectModel;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridColumn
    {
        internal SfDataGrid Owner;

        public string MappingName { get; set; }

        public string HeaderText { get; set; }

        /// <summary>The width asked for; NaN leaves it to the grid's DefaultColumnWidth.</summary>
        public double Width { get; set; } = double.NaN;

        /// <summary>The width the grid gives the column (the last one stretched by ColumnSizer.LastColumnFill).</summary>
        public double ActualWidth => Owner?.ActualWidthOf(this) ?? (double.IsNaN(Width) ? 0 : Width);

        /// <summary>Host: the text the column's cell shows for a record, its MappingName property.</summary>
        public string GetCellText(object record) => record?.GetType().GetProperty(MappingName ?? "")?.GetValue(record)?.ToString();
    }

    /// <summary>A column that shows the MappingName property of each record as text.</summary>
    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>The grid's column list; it tells each column which grid holds it.</summary>
    public class Columns : ObservableCollection<GridColumn>
    {
        readonly SfDataGrid _owner;

        internal Columns(SfDataGrid owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, GridColumn item)
        {
            this[index].Owner = null;
            item.Owner = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var column in this)
            {
                column.Owner = null;
            }
            base.ClearItems();
        }
    }
}
