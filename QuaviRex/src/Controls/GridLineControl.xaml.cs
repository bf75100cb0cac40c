/*
 * Draws a grid of evenly spaced horizontal and vertical lines by filling a canvas with thin Border
 * elements. UpdateGridLines clears the canvas and rebuilds every line from the canvas's current
 * size, Rows, Columns, the edge flags and any per-line overrides. It runs from the constructor, on
 * size changes, when Rows or Columns change, and when overrides are added or cleared. Changes to
 * BorderWidth, BorderColor or the edge flags only show on the next rebuild.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    public partial class GridLineControl : UserControl
    {
        /// <summary>
        /// Overrides the width and brush of the lines beside one column. Column is the zero-based
        /// column, and AddColumnInfo stores the entry under line index Column, Column + 1, or both.
        /// </summary>
        public class GridLineColumnInfo
        {
            public Brush Brush = null;
            public int Column = -1;
            public int BorderWidth = 1;

            public GridLineColumnInfo(int iColumn, Brush brush, int iBorderWidth = 1)
            {
                this.Column = iColumn;
                this.Brush = brush;
                this.BorderWidth = iBorderWidth;
            }
        };

        #region Properties
        /// <summary>
        /// Number of horizontal bands. A change rebuilds the lines through OnRowsChanged.
        /// </summary>
        private static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(GridLineControl),
                new PropertyMetadata(5, new PropertyChangedCallback(OnRowsChanged)));
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        private static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(GridLineControl),
                new PropertyMetadata(3, new PropertyChangedCallback(OnColumnsChanged)));
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// Read only while lines are being rebuilt. Setting either edge flag does not trigger a
        /// rebuild by itself.
        /// </summary>
        public static readonly DependencyProperty IncludeLeftMostLineProperty =
            DependencyProperty.Register("IncludeLeftMostLine", typeof(bool), typeof(GridLineControl),
                new PropertyMetadata(true));
        public bool IncludeLeftMostLine
        {
            get { return (bool)GetValue(IncludeLeftMostLineProperty); }
            set { SetValue(IncludeLeftMostLineProperty, value); }
        }

        public static readonly DependencyProperty IncludeRightMostLineProperty =
            DependencyProperty.Register("IncludeRightMostLine", typeof(bool), typeof(GridLineControl),
                new PropertyMetadata(true));
        public bool IncludeRightMostLine
        {
            get { return (bool)GetValue(IncludeRightMostLineProperty); }
            set { SetValue(IncludeRightMostLineProperty, value); }
        }

        /// <summary>
        /// Thickness of lines that have no override. The bottom and right-most lines are pulled
        /// inward by this value even when an override gives that line a different width.
        /// </summary>
        public int BorderWidth { get; set; } = 1;

        public SolidColorBrush BorderColor { get; set; } = new SolidColorBrush(Colors.DarkGray);

        /// <summary>
        /// Keys are vertical line indices: 0 is the left edge and Columns is the right edge.
        /// </summary>
        private Dictionary<int, GridLineColumnInfo> ColumnInfos = new Dictionary<int, GridLineColumnInfo>();
        #endregion

        public GridLineControl()
        {
            InitializeComponent();

            // Before layout the canvas has no size, so this call returns early. The first real
            // drawing comes from the SizeChanged handler.
            UpdateGridLines();
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateGridLines();
        }
        private void UpdateGridLines()
        {
            int i = 0;
            double rowHeight = 0;
            double colWidth = 0;
            Border line = null;
            GridLineColumnInfo info = null;

            // Nothing is drawn until layout gives the canvas a size, and any existing lines stay
            // in place.
            if ((0 == CanvasLines.ActualWidth) || (0 == CanvasLines.ActualHeight))
            {
                return;
            }
            // Remove all previous lines
            CanvasLines.Children.Clear();

            // Row line offsets
            rowHeight = CanvasLines.ActualHeight / Rows;

            // Column line offsets
            colWidth = CanvasLines.ActualWidth / Columns;

            // Fudge factors

            double delta = CanvasLines.ActualHeight / (rowHeight * Rows);

            // Create the row lines
            if (Rows > 0)
            {
                // Draws Rows + 1 horizontal lines, top edge through bottom edge. For a height of
                // 100 and 5 rows the tops are 0, 20, 40, 60, 80, and the last line sits at 100 -
                // BorderWidth + delta, held within the canvas.
                for (i = 0; i <= Rows; i++)
                {
                    line = new Border();
                    line.Width = CanvasLines.ActualWidth;
                    line.Height = this.BorderWidth;
                    line.Background = this.BorderColor;
                    // Only the last row line gets delta. Because rowHeight * Rows gives back the
                    // canvas height, delta is about 1, which moves that line past height -
                    // BorderWidth, where the check below pulls it back.
                    double wrinkle = 0;
                    if (i == Rows) wrinkle = delta;
                    Canvas.SetTop(line, i * rowHeight - (i == Rows ? this.BorderWidth : 0) + wrinkle);
                    
                    // Keeps a row line from extending past the canvas bottom.
                    if (Canvas.GetTop(line) > CanvasLines.ActualHeight - this.BorderWidth)
                    {
                        // For a height of 100 and a BorderWidth of 1, the last line's top becomes
                        // 99, so its bottom edge meets the canvas edge.
                        Canvas.SetTop(line, CanvasLines.ActualHeight - this.BorderWidth);
                    }
                    CanvasLines.Children.Add(line);
                }
            }

            // Create column lines
            if (Columns > 0)
            {
                // Places Columns + 1 vertical lines at multiples of colWidth. For a width of 300
                // and 3 columns, their lefts are 0, 100, 200 and 300 - BorderWidth.
                for (i = 0; i <= Columns; i++)
                {
                    // Don't draw the left-most column if we aren't supposed to or this is the right-most line
                    if (!IncludeLeftMostLine && i == 0) continue;
                    if (!IncludeRightMostLine && i == Columns) continue;

                    // See if we have column info
                    info = null;
                    // A line with no override falls back to the control's BorderWidth and
                    // BorderColor.
                    if (ColumnInfos.ContainsKey(i))
                    {
                        info = ColumnInfos[i];
                    }

                    line = new Border();
                    line.Width = info != null ? info.BorderWidth : BorderWidth;
                    line.Height = CanvasLines.ActualHeight;
                    line.Background = info != null ? info.Brush : BorderColor;
                    // The right-most line is shifted left by the control's BorderWidth so that it
                    // stays inside the canvas.
                    Canvas.SetLeft(line, i * colWidth - (i == Columns ? this.BorderWidth : 0));
                    CanvasLines.Children.Add(line);
                }
            }
        }

        /// <summary>
        /// The static callback forwards to the instance, so a change to Rows rebuilds the grid
        /// right away.
        /// </summary>
        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridLineControl ctrl = d as GridLineControl;
            if (null != ctrl)
            {
                ctrl.OnRowsChanged();
            }
        }
        private void OnRowsChanged()
        {
            UpdateGridLines();
        }
        /// <summary>
        /// Same forwarding as for Rows, so a change in column count rebuilds the grid immediately.
        /// </summary>
        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridLineControl ctrl = d as GridLineControl;
            if (null != ctrl)
            {
                ctrl.OnColumnsChanged();
            }
        }
        private void OnColumnsChanged()
        {
            UpdateGridLines();
        }

        /// <summary>
        /// For column 1 with both sides set, the info is stored under keys 1 and 2, the lines to
        /// the left and right of that column. A later call for a neighbouring column replaces the
        /// entry on the line they share. A null info is ignored and causes no rebuild.
        /// </summary>
        public void AddColumnInfo(GridLineColumnInfo info, bool bLeftSide = true, bool bRightSide = true)
        {
            if (null == info) return;

            // Add column info for both the left and right of this column
            if (bLeftSide)
            {
                ColumnInfos[info.Column] = info;
            }

            if (bRightSide)
            {
                ColumnInfos[info.Column + 1] = info;
            }

            UpdateGridLines();
        }

        public void ClearColumnBrushes()
        {
            // Drops every override, so on the rebuild all lines return to BorderWidth and
            // BorderColor.
            this.ColumnInfos.Clear();
            UpdateGridLines();
        }
    }
}
