using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaviRex.Database;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Square category colour swatch: a circle showing up to four colours as equal slices, given
    /// either as Colors or as category records (Categories). Shared by the program and the add-in.
    /// </summary>
    public class ColorListItem : UserControl, INotifyPropertyChanged
    {
        private const string TAG = "ColorListItem";

        private static readonly Color ColorDefault = Color.FromRgb(208, 208, 208);

        public ColorListItem()
        {
            UpdateColors();
        }

        /// <summary>
        /// An explicit colour (anything but transparent) wins; otherwise the category's own colour,
        /// or palette entry 10 when there is no category.
        /// </summary>
        public static Color ColorFromCategory(Record category, Color colorSpecified)
        {
            if (colorSpecified != System.Windows.Media.Colors.Transparent)
                return colorSpecified;
            if (category == null)
                return Database.Categories.Colors[10];
            return Database.Categories.ToColor(category.GetString("color"), (int)category.GetLong("colorIndex"));
        }

        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("Colors", typeof(IList<Color>), typeof(ColorListItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnColorsChanged));

        private static void OnColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorListItem)d).UpdateColors();
        }

        public IList<Color> Colors
        {
            get { return (IList<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        private List<Record> _Categories = null;
        /// <summary>
        /// Category records to show; sets Colors to their colours.
        /// </summary>
        public List<Record> Categories
        {
            get { return _Categories; }
            set
            {
                _Categories = value;
                List<Color> colors = null;
                if (value != null)
                {
                    colors = new List<Color>();
                    foreach (Record record in value)
                        colors.Add(ColorFromCategory(record, System.Windows.Media.Colors.Transparent));
                }
                Colors = colors;
            }
        }

        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public Color Color3 { get; set; }
        public Color Color4 { get; set; }

        /// <summary>
        /// Color1..Color4 are the first four colours; missing ones repeat the previous, and an
        /// empty list gives light grey.
        /// </summary>
        private void UpdateColors()
        {
            IList<Color> colors = Colors;
            Color1 = (colors != null && colors.Count > 0) ? colors[0] : ColorDefault;
            Color2 = (colors != null && colors.Count > 1) ? colors[1] : Color1;
            Color3 = (colors != null && colors.Count > 2) ? colors[2] : Color2;
            Color4 = (colors != null && colors.Count > 3) ? colors[3] : Color3;

            OnPropertyChanged("Color1");
            OnPropertyChanged("Color2");
            OnPropertyChanged("Color3");
            OnPropertyChanged("Color4");
            OnPropertyChanged("VisibilityCategory1");
            OnPropertyChanged("VisibilityCategory2");
            OnPropertyChanged("VisibilityCategory3");
            OnPropertyChanged("VisibilityCategory4");
            InvalidateVisual();
        }

        /// <summary>
        /// Number of slices drawn: 1 to 4.
        /// </summary>
        private int SliceCount
        {
            get
            {
                int n = Colors != null ? Colors.Count : 0;
                return Math.Max(1, Math.Min(4, n));
            }
        }

        public Visibility VisibilityCategory1 { get { return SliceCount == 1 ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility VisibilityCategory2 { get { return SliceCount == 2 ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility VisibilityCategory3 { get { return SliceCount == 3 ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility VisibilityCategory4 { get { return SliceCount == 4 ? Visibility.Visible : Visibility.Collapsed; } }

        /// <summary>
        /// Always a square: 32x32 unbounded, else the smaller bounded side.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double dWidth = double.IsInfinity(constraint.Width) ? double.NaN : constraint.Width;
            double dHeight = double.IsInfinity(constraint.Height) ? double.NaN : constraint.Height;
            if (!double.IsNaN(Width))
                dWidth = Width;
            if (!double.IsNaN(Height))
                dHeight = Height;

            double dSide;
            if (double.IsNaN(dWidth) && double.IsNaN(dHeight))
                dSide = 32;
            else if (double.IsNaN(dWidth))
                dSide = dHeight;
            else if (double.IsNaN(dHeight))
                dSide = dWidth;
            else
                dSide = Math.Min(dWidth, dHeight);
            return new Size(dSide, dSide);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double dSide = Math.Min(ActualWidth, ActualHeight);
            if (dSide <= 0)
                return;
            double r = dSide / 2;
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            Color[] slices = new Color[] { Color1, Color2, Color3, Color4 };
            int n = SliceCount;

            if (n == 1)
            {
                dc.DrawEllipse(new SolidColorBrush(Color1), null, center, r, r);
                return;
            }

            // Slices start at twelve o'clock and go clockwise.
            for (int i = 0; i < n; i++)
            {
                double a0 = 2 * Math.PI * i / n - Math.PI / 2;
                double a1 = 2 * Math.PI * (i + 1) / n - Math.PI / 2;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    ctx.BeginFigure(center, true, true);
                    ctx.LineTo(new Point(center.X + r * Math.Cos(a0), center.Y + r * Math.Sin(a0)), false, false);
                    ctx.ArcTo(new Point(center.X + r * Math.Cos(a1), center.Y + r * Math.Sin(a1)), new Size(r, r), 0, (a1 - a0) > Math.PI, SweepDirection.Clockwise, false, false);
                }
                geometry.Freeze();
                dc.DrawGeometry(new SolidColorBrush(slices[i]), null, geometry);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string sProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sProperty));
        }
    }
}
