// Stand-in for Syncfusion SfDataGrid: enums, style, cell index and event arguments.
using System;
using System.Collections.Generic;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// This stub has only None and Single, while the real enum also has SingleDeselect and
    /// Multiple.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single
    }

    public enum ScrollingMode
    {
        PixelLine
    }

    public enum ColumnSizer
    {
        None,
        LastColumnFill
    }

    public enum ProgressStates
    {
        Started,
        Completed
    }

    /// <summary>Colours of the grid; the stand-in draws nothing, so it holds none.</summary>
    public class GridStyle
    {
    }

    /// <summary>A cell: row 0 is the header row, row n the n-th record.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }

    public class GridLoadedEventArgs : EventArgs
    {
    }

    public class GridItemsSourceChangedEventArgs : EventArgs
    {
    }

    public class GridTappedEventArgs : EventArgs
    {
        internal GridTappedEventArgs(RowColumnIndex rowColumnIndex)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }
    }

    public class GridLongPressedEventArgs : EventArgs
    {
        internal GridLongPressedEventArgs(RowColumnIndex rowColumnIndex)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        internal GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public class GridResizingEventArgs : EventArgs
    {
        internal GridResizingEventArgs(ProgressStates resizingState)
        {
            ResizingState = resizingState;
        }

        public ProgressStates ResizingState { get; }
    }
}
