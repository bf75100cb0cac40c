using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using QuaviRex.Database;

namespace QuaviRex.Pages.EventPages
{
    /// <summary>
    /// The time grid of the day and week views: one column per day with the hours down the side,
    /// the all-day events (and, when shown, the tasks due) in a strip on top, and each timed event
    /// as a block from its start to its end. Overlapping events share their column side by side.
    /// Events are dragged to another time or day (MoveRecord); a double click on an empty slot or
    /// on an event asks for a new or the existing event.
    /// </summary>
    public class EventDayWeekControl : UserControl
    {
        private const double TIME_COLUMN_WIDTH = 50;
        private const int SLOT_MINUTES = 15;

        public class MoveRecordArgs : EventArgs
        {
            /// <summary>The instance as it was before the move (its day, time and owner).</summary>
            public Record Record { get; private set; }
            public DateTime NewStart { get; private set; }
            public bool AllDay { get; private set; }

            public MoveRecordArgs(Record record, DateTime dtNewStart, bool bAllDay)
            {
                Record = record;
                NewStart = dtNewStart;
                AllDay = bAllDay;
            }
        }
        public delegate void MoveRecordHandler(object source, MoveRecordArgs e);

        public class RecordArgs : EventArgs
        {
            public DataRow Row { get; private set; }
            public RecordArgs(DataRow row) { Row = row; }
        }

        public class SlotArgs : EventArgs
        {
            public DateTime Start { get; private set; }
            public bool AllDay { get; private set; }
            public SlotArgs(DateTime dtStart, bool bAllDay) { Start = dtStart; AllDay = bAllDay; }
        }

        /// <summary>An event (or task) was dropped on another time, day or (multi-user) column.</summary>
        public event MoveRecordHandler MoveRecord;
        public event EventHandler<RecordArgs> RecordSelected;
        public event EventHandler<RecordArgs> RecordOpened;
        public event EventHandler<SlotArgs> SlotOpened;
        public event ScrollChangedEventHandler HourScrollChanged;

        private readonly Grid _GridHeader = new Grid();
        private readonly Grid _GridAllDay = new Grid();
        private readonly Grid _GridHours = new Grid();
        private readonly ScrollViewer _ScrollViewer = new ScrollViewer();
        private Point _DragStart;
        private Border _DragSource;

        public DateTime StartDate { get; set; } = DateTime.Today;
        public int Days { get; set; } = 1;
        public double HourHeight { get; set; } = 40;
        public DataTable Records { get; set; }
        public DataTable Tasks { get; set; }
        public bool ShowStartTime { get; set; } = true;

        public EventDayWeekControl()
        {
            Grid root = new Grid();
            root.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_GridAllDay, 1);
            Grid.SetRow(_ScrollViewer, 2);
            root.Children.Add(_GridHeader);
            root.Children.Add(_GridAllDay);
            root.Children.Add(_ScrollViewer);
            _ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _ScrollViewer.Content = _GridHours;
            _ScrollViewer.ScrollChanged += (s, e) => HourScrollChanged?.Invoke(this, e);
            _GridAllDay.AllowDrop = true;
            _GridAllDay.Background = Brushes.Transparent;
            Content = root;
        }

        public void ScrollToVerticalOffset(double dOffset)
        {
            if (Math.Abs(_ScrollViewer.VerticalOffset - dOffset) > 0.5)
                _ScrollViewer.ScrollToVerticalOffset(dOffset);
        }

        /// <summary>Scrolls so that the given hour is at the top.</summary>
        public void ScrollToHour(double dHour)
        {
            _ScrollViewer.ScrollToVerticalOffset(Math.Max(0, dHour) * HourHeight);
        }

        private void SetColumns(Grid grid)
        {
            grid.ColumnDefinitions.Clear();
            grid.Children.Clear();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(TIME_COLUMN_WIDTH) });
            for (int i = 0; i < Days; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        }

        private static DateTime ToLocal(object value)
        {
            return value is long ? BaseTable.ToDateTime((long)value).ToLocalTime() : DateTime.MinValue;
        }

        /// <summary>
        /// The day an instance row stands on: its displayDay (local midnight). An all-day or
        /// multi-day event has one row per day, each holding the whole event's start and end.
        /// </summary>
        private static DateTime DisplayDay(DataRow row)
        {
            return ToLocal(row[InternalEvents.Fields.DISPLAY_DAY]).Date;
        }

        private static bool IsAllDay(DataRow row)
        {
            return row.Table.Columns.Contains(InternalEvents.Fields.ALL_DAY) && row[InternalEvents.Fields.ALL_DAY] is long && (long)row[InternalEvents.Fields.ALL_DAY] == 1;
        }

        private Brush EventBrush(DataRow row)
        {
            if (row.Table.Columns.Contains(InternalEvents.Fields.COLOR_INT) && row[InternalEvents.Fields.COLOR_INT] is long && (long)row[InternalEvents.Fields.COLOR_INT] != 0)
            {
                long lColor = (long)row[InternalEvents.Fields.COLOR_INT];
                return new SolidColorBrush(Color.FromArgb(0xFF, (byte)((lColor >> 16) & 0xFF), (byte)((lColor >> 8) & 0xFF), (byte)(lColor & 0xFF)));
            }
            return (TryFindResource("ListSelectedBackgroundColorBrush") as Brush) ?? Brushes.LightSteelBlue;
        }

        /// <summary>Builds the grid again from StartDate, Days, Records and Tasks.</summary>
        public void Rebuild()
        {
            SetColumns(_GridHeader);
            SetColumns(_GridAllDay);
            SetColumns(_GridHours);
            _GridHours.RowDefinitions.Clear();
            _GridHours.Height = 24 * HourHeight;

            StackPanel hours = new StackPanel();
            for (int iHour = 0; iHour < 24; iHour++)
            {
                hours.Children.Add(new TextBlock()
                {
                    Text = DateTime.Today.AddHours(iHour).ToString("t"),
                    Height = HourHeight,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 0, 4, 0),
                });
            }
            _GridHours.Children.Add(hours);

            List<DataRow> rows = Records == null ? new List<DataRow>() : Records.Rows.Cast<DataRow>().ToList();
            for (int iDay = 0; iDay < Days; iDay++)
            {
                DateTime dtDay = StartDate.Date.AddDays(iDay);
                DateTime dtDayEnd = dtDay.AddDays(1);

                TextBlock header = new TextBlock() { Text = dtDay.ToString("ddd d"), HorizontalAlignment = HorizontalAlignment.Center, FontWeight = dtDay == DateTime.Today ? FontWeights.Bold : FontWeights.Normal };
                Grid.SetColumn(header, iDay + 1);
                _GridHeader.Children.Add(header);

                // The all-day strip: all-day events and tasks due that day.
                StackPanel allDay = new StackPanel() { Background = Brushes.Transparent, MinHeight = 8, Tag = dtDay };
                allDay.AllowDrop = true;
                allDay.Drop += AllDay_Drop;
                allDay.MouseLeftButtonDown += AllDay_MouseLeftButtonDown;
                Grid.SetColumn(allDay, iDay + 1);
                _GridAllDay.Children.Add(allDay);
                foreach (DataRow row in rows.Where(r => IsAllDay(r) && DisplayDay(r) == dtDay))
                    allDay.Children.Add(CreateEventBlock(row, row[InternalEvents.Fields.SUBJECT] as string));
                if (Tasks != null)
                {
                    foreach (DataRow task in Tasks.Rows)
                    {
                        DateTime dtDue = ToLocal(task[Tasks.Columns.Contains(Database.Tasks.Fields.DUE_TIME) ? Database.Tasks.Fields.DUE_TIME : Database.Tasks.Fields.START_TIME]);
                        if (dtDue.Date == dtDay)
                            allDay.Children.Add(new TextBlock() { Text = "\u2610 " + (task[Database.Tasks.Fields.SUBJECT] as string), TextTrimming = TextTrimming.CharacterEllipsis });
                    }
                }

                // The timed events of the day, cut to the day, in lanes where they overlap.
                List<Tuple<DataRow, DateTime, DateTime>> segments = new List<Tuple<DataRow, DateTime, DateTime>>();
                foreach (DataRow row in rows.Where(r => !IsAllDay(r) && DisplayDay(r) == dtDay))
                {
                    DateTime dtStart = ToLocal(row[InternalEvents.Fields.START_TIME_UTC]);
                    DateTime dtEnd = ToLocal(row[InternalEvents.Fields.END_TIME_UTC]);
                    if (dtEnd < dtStart.AddMinutes(SLOT_MINUTES))
                        dtEnd = dtStart.AddMinutes(SLOT_MINUTES);
                    if (dtStart < dtDayEnd && dtEnd > dtDay)
                        segments.Add(Tuple.Create(row, dtStart < dtDay ? dtDay : dtStart, dtEnd > dtDayEnd ? dtDayEnd : dtEnd));
                }
                segments = segments.OrderBy(s => s.Item2).ThenByDescending(s => s.Item3).ToList();
                List<DateTime> laneEnds = new List<DateTime>();
                List<int> lanes = new List<int>();
                foreach (var segment in segments)
                {
                    int iLane = laneEnds.FindIndex(dtEnd => dtEnd <= segment.Item2);
                    if (iLane < 0)
                    {
                        laneEnds.Add(segment.Item3);
                        iLane = laneEnds.Count - 1;
                    }
                    else
                        laneEnds[iLane] = segment.Item3;
                    lanes.Add(iLane);
                }

                Grid dayGrid = new Grid() { Background = Brushes.Transparent, Tag = dtDay, AllowDrop = true };
                dayGrid.Drop += Day_Drop;
                dayGrid.MouseLeftButtonDown += Day_MouseLeftButtonDown;
                for (int iHour = 1; iHour < 24; iHour++)
                    dayGrid.Children.Add(new Border() { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, iHour * HourHeight, 0, 0), IsHitTestVisible = false });
                int iLanes = Math.Max(1, laneEnds.Count);
                List<Canvas> laneCanvases = new List<Canvas>();
                for (int i = 0; i < iLanes; i++)
                {
                    dayGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    Canvas canvas = new Canvas();
                    Grid.SetColumn(canvas, i);
                    dayGrid.Children.Add(canvas);
                    laneCanvases.Add(canvas);
                }
                for (int i = 0; i < segments.Count; i++)
                {
                    var segment = segments[i];
                    Canvas canvas = laneCanvases[lanes[i]];
                    string sText = segment.Item1[InternalEvents.Fields.SUBJECT] as string;
                    if (ShowStartTime)
                        sText = ToLocal(segment.Item1[InternalEvents.Fields.START_TIME_UTC]).ToString("t") + " " + sText;
                    Border block = CreateEventBlock(segment.Item1, sText);
                    Canvas.SetTop(block, (segment.Item2 - dtDay).TotalHours * HourHeight);
                    block.Height = Math.Max(HourHeight / 4, (segment.Item3 - segment.Item2).TotalHours * HourHeight);
                    block.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = canvas });
                    canvas.Children.Add(block);
                }
                Grid.SetColumn(dayGrid, iDay + 1);
                _GridHours.Children.Add(dayGrid);
            }
        }

        private Border CreateEventBlock(DataRow row, string sText)
        {
            Border block = new Border()
            {
                Background = EventBrush(row),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(1),
                Padding = new Thickness(2, 0, 2, 0),
                Child = new TextBlock() { Text = sText, TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.CharacterEllipsis },
                Tag = row,
                Cursor = Cursors.Hand,
            };
            block.MouseLeftButtonDown += Block_MouseLeftButtonDown;
            block.MouseMove += Block_MouseMove;
            return block;
        }

        private void Block_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border block = (Border)sender;
            DataRow row = block.Tag as DataRow;
            e.Handled = true;
            if (row == null)
                return;
            if (e.ClickCount >= 2)
            {
                _DragSource = null;
                RecordOpened?.Invoke(this, new RecordArgs(row));
                return;
            }
            _DragSource = block;
            _DragStart = e.GetPosition(this);
            RecordSelected?.Invoke(this, new RecordArgs(row));
        }

        private void Block_MouseMove(object sender, MouseEventArgs e)
        {
            if (_DragSource != sender || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(this) - _DragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            DataRow row = _DragSource.Tag as DataRow;
            _DragSource = null;
            if (row != null)
                DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(DataRow), row), DragDropEffects.Move);
        }

        /// <summary>The start of the slot under the point of a day column, in steps of a quarter hour.</summary>
        private DateTime SlotAt(FrameworkElement dayGrid, Point pt)
        {
            DateTime dtDay = (DateTime)dayGrid.Tag;
            int iMinutes = (int)(pt.Y / HourHeight * 60);
            iMinutes = Math.Max(0, Math.Min(24 * 60 - SLOT_MINUTES, iMinutes / SLOT_MINUTES * SLOT_MINUTES));
            return dtDay.AddMinutes(iMinutes);
        }

        private void Day_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
            {
                DateTime dtSlot = SlotAt((FrameworkElement)sender, e.GetPosition((IInputElement)sender));
                // A new event starts on the half hour clicked.
                SlotOpened?.Invoke(this, new SlotArgs(dtSlot.AddMinutes(-(dtSlot.Minute % 30)), false));
            }
        }

        private void AllDay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2)
                SlotOpened?.Invoke(this, new SlotArgs((DateTime)((FrameworkElement)sender).Tag, true));
        }

        private void Day_Drop(object sender, DragEventArgs e)
        {
            DataRow row = e.Data.GetData(typeof(DataRow)) as DataRow;
            if (row == null)
                return;
            DateTime dtDrop = SlotAt((FrameworkElement)sender, e.GetPosition((IInputElement)sender));
            e.Handled = true;
            MoveRecord?.Invoke(this, new MoveRecordArgs(new Record(row), dtDrop, false));
        }

        private void AllDay_Drop(object sender, DragEventArgs e)
        {
            DataRow row = e.Data.GetData(typeof(DataRow)) as DataRow;
            if (row == null)
                return;
            e.Handled = true;
            MoveRecord?.Invoke(this, new MoveRecordArgs(new Record(row), (DateTime)((FrameworkElement)sender).Tag, true));
        }
    }
}
