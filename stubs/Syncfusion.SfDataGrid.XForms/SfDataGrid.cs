// Stand-in for Syncfusion SfDataGrid: the data grid, a plain Xamarin.Forms view holding its records and columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Rows are the records of ItemsSource (row 0 is the header), columns come from Columns (or from the
    /// record's properties when AutoGenerateColumns is set). It draws nothing; the host delivers taps,
    /// long presses and column resizes through Tap, LongPress and ResizeColumn. Properties set from XAML
    /// are bindable; the ones only code sets are plain.
    /// </summary>
    public class SfDataGrid : View, IDisposable
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(SfDataGrid), 50d);

        public static readonly BindableProperty DefaultColumnWidthProperty =
            BindableProperty.Create(nameof(DefaultColumnWidth), typeof(double), typeof(SfDataGrid), 100d);

        public static readonly BindableProperty ColumnSizerProperty =
            BindableProperty.Create(nameof(ColumnSizer), typeof(ColumnSizer), typeof(SfDataGrid), ColumnSizer.None);

        /// <summary>
        /// Only stored: this stub always lists every record, while the real grid loads records on
        /// demand when this is set.
        /// </summary>
        public static readonly BindableProperty EnableDataVirtualizationProperty =
            BindableProperty.Create(nameof(EnableDataVirtualization), typeof(bool), typeof(SfDataGrid), false);

        readonly RowGenerator _rowGenerator = new RowGenerator();
        List<object> _selected = new List<object>();
        GridCollectionView _view;
        double _scrollOffset;
        bool _loaded;

        public SfDataGrid()
        {
            Columns = new Columns(this);
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public event EventHandler<GridLoadedEventArgs> GridLoaded;

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<GridTappedEventArgs> GridTapped;

        public event EventHandler<GridLongPressedEventArgs> GridLongPressed;

        public event EventHandler<GridResizingEventArgs> ColumnResizing;

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public double RowHeight
        {
            get => (double)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public double DefaultColumnWidth
        {
            get => (double)GetValue(DefaultColumnWidthProperty);
            set => SetValue(DefaultColumnWidthProperty, value);
        }

        public ColumnSizer ColumnSizer
        {
            get => (ColumnSizer)GetValue(ColumnSizerProperty);
            set => SetValue(ColumnSizerProperty, value);
        }

        public bool EnableDataVirtualization
        {
            get => (bool)GetValue(EnableDataVirtualizationProperty);
            set => SetValue(EnableDataVirtualizationProperty, value);
        }

        public Columns Columns { get; }

        public bool AutoGenerateColumns { get; set; } = true;

        public bool AllowResizingColumn { get; set; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public ScrollingMode ScrollingMode { get; set; } = ScrollingMode.PixelLine;

        public GridStyle GridStyle { get; set; } = new GridStyle();

        /// <summary>
        /// Only stored: this stub draws nothing, while the real grid shows a busy indicator while
        /// this is true.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>The view over ItemsSource; null while there is none.</summary>
        public ICollectionViewAdv View => _view;

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>Position of the first selected record in ItemsSource, -1 when nothing is selected.</summary>
        public int SelectedIndex => SelectedItems.Count == 0 ? -1 : Records().IndexOf(SelectedItems[0]);

        public RowGenerator GetRowGenerator() => _rowGenerator;

        /// <summary>The record shown in a row, null for the header row or past the last record.</summary>
        public object GetRecordAtRowIndex(int rowIndex)
        {
            var records = Records();
            return rowIndex >= 1 && rowIndex <= records.Count ? records[rowIndex - 1] : null;
        }

        /// <summary>Top-left corner of a cell in the grid's coordinates, after scrolling.</summary>
        public Point RowColumnIndexToPoint(RowColumnIndex rowColumnIndex)
        {
            var x = Columns.Take(Math.Max(0, Math.Min(rowColumnIndex.ColumnIndex, Columns.Count))).Sum(c => c.ActualWidth);
            return new Point(x, rowColumnIndex.RowIndex * RowHeight - _scrollOffset);
        }

        /// <summary>Scrolls so the row sits at the given position of the grid.</summary>
        public void ScrollToRowIndex(int rowIndex, bool canAnimate, ScrollToPosition position)
        {
            // canAnimate is ignored here and the offset changes at once, while the real grid can
            // animate the scroll.
            var top = rowIndex * RowHeight;
            var height = Math.Max(0, Height);
            switch (position)
            {
                case ScrollToPosition.Center:
                    _scrollOffset = top - (height - RowHeight) / 2;
                    break;
                case ScrollToPosition.End:
                    _scrollOffset = top + RowHeight - height;
                    break;
                case ScrollToPosition.MakeVisible:
                    if (top < _scrollOffset)
                    {
                        _scrollOffset = top;
                    }
                    else if (top + RowHeight > _scrollOffset + height)
                    {
                        _scrollOffset = top + RowHeight - height;
                    }
                    break;
                default:
                    _scrollOffset = top;
                    break;
            }
            var maxOffset = Math.Max(0, (Records().Count + 1) * RowHeight - height);
            _scrollOffset = Math.Max(0, Math.Min(_scrollOffset, maxOffset));
        }

        /// <summary>Host: a tap on a cell selects its record (unless SelectionMode is None) and raises GridTapped.</summary>
        public void Tap(RowColumnIndex rowColumnIndex)
        {
            var record = GetRecordAtRowIndex(rowColumnIndex.RowIndex);
            if (record != null && SelectionMode != SelectionMode.None)
            {
                SelectedItems.Clear();
                SelectedItems.Add(record);
            }
            GridTapped?.Invoke(this, new GridTappedEventArgs(rowColumnIndex));
        }

        /// <summary>Host: a long press on a cell raises GridLongPressed.</summary>
        public void LongPress(RowColumnIndex rowColumnIndex)
        {
            GridLongPressed?.Invoke(this, new GridLongPressedEventArgs(rowColumnIndex));
        }

        /// <summary>Host: a drag of a column's edge to a new width; only when AllowResizingColumn is set.</summary>
        public bool ResizeColumn(int columnIndex, double width)
        {
            if (!AllowResizingColumn || columnIndex < 0 || columnIndex >= Columns.Count)
            {
                return false;
            }
            ColumnResizing?.Invoke(this, new GridResizingEventArgs(ProgressStates.Started));
            Columns[columnIndex].Width = Math.Max(0, width);
            ColumnResizing?.Invoke(this, new GridResizingEventArgs(ProgressStates.Completed));
            return true;
        }

        public void Dispose()
        {
            if (ItemsSource is INotifyCollectionChanged source)
            {
                source.CollectionChanged -= OnSourceChanged;
            }
            SelectedItems.CollectionChanged -= OnSelectedItemsChanged;
            _rowGenerator.Items.Clear();
            _view = null;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (!_loaded && width > 0 && height > 0)
            {
                _loaded = true;
                GridLoaded?.Invoke(this, new GridLoadedEventArgs());
            }
        }

        internal double ActualWidthOf(GridColumn column)
        {
            var width = WidthOf(column);
            if (ColumnSizer == ColumnSizer.LastColumnFill && Width > 0 && Columns.Count > 0 && Columns[Columns.Count - 1] == column)
            {
                width = Math.Max(width, Width - Columns.Take(Columns.Count - 1).Sum(WidthOf));
            }
            return width;
        }

        double WidthOf(GridColumn column) => double.IsNaN(column.Width) ? DefaultColumnWidth : column.Width;

        List<object> Records() => (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnSourceChanged;
            }
            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnSourceChanged;
            }
            _view = newSource == null ? null : new GridCollectionView(this);
            if (AutoGenerateColumns && Columns.Count == 0)
            {
                GenerateColumns(newSource as IEnumerable);
            }
            RefreshRows();
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshRows();
        }

        /// <summary>One text column per public property of the record type.</summary>
        void GenerateColumns(IEnumerable source)
        {
            var recordType = source?.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault(t => t != typeof(object))
                ?? source?.Cast<object>().FirstOrDefault()?.GetType();
            if (recordType == null)
            {
                return;
            }
            foreach (var property in recordType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                Columns.Add(new GridTextColumn { MappingName = property.Name, HeaderText = property.Name });
            }
        }

        /// <summary>Generates the header row and one row per record, unless the view defers it.</summary>
        internal void RefreshRows()
        {
            if (_view != null && _view.Deferred)
            {
                return;
            }
            _rowGenerator.Items.Clear();
            if (_view == null)
            {
                return;
            }
            var count = Records().Count;
            for (var rowIndex = 0; rowIndex <= count; rowIndex++)
            {
                _rowGenerator.Items.Add(new DataRowBase(rowIndex));
            }
        }

        void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var current = SelectedItems.ToList();
            var added = current.Where(item => !_selected.Contains(item)).ToList();
            var removed = _selected.Where(item => !current.Contains(item)).ToList();
            _selected = current;
            if (added.Count > 0 || removed.Count > 0)
            {
                SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(added, removed));
            }
        }

        sealed class GridCollectionView : ICollectionViewAdv
        {
            readonly SfDataGrid _grid;
            int _deferCount;

            internal GridCollectionView(SfDataGrid grid)
            {
                _grid = grid;
            }

            internal bool Deferred => _deferCount > 0;

            public void BeginInit(bool deferRefresh)
            {
                if (deferRefresh)
                {
                    _deferCount++;
                }
            }

            public void EndInit()
            {
                if (_deferCount > 0 && --_deferCount == 0 && _grid._view == this)
                {
                    _grid.RefreshRows();
                }
            }
        }
    }
}
