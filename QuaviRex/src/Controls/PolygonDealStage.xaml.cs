/*
 * Draws a named, coloured stage shape whose polygon is rebuilt from the control's size on every
 * resize, so the shape always spans the control. PolygonName and PolygonColor are dependency
 * properties, and the colour defaults to blue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for PolygonDealStage.xaml
    /// </summary>
    public partial class PolygonDealStage : UserControl
    {
        private const string TAG = "PolygonDealStage";

        public static readonly DependencyProperty PolygonNameProperty = DependencyProperty.Register("PolygonName", typeof(string), typeof(PolygonDealStage), new PropertyMetadata(null));
        public string PolygonName
        {
            get { return (string)GetValue(PolygonNameProperty); }
            set { SetValue(PolygonNameProperty, value); }
        }

        public static readonly DependencyProperty PolygonColorProperty = DependencyProperty.Register("PolygonColor", typeof(Color), typeof(PolygonDealStage), new PropertyMetadata(Colors.Blue));
        public Color PolygonColor
        {
            get { return (Color)GetValue(PolygonColorProperty); }
            set { SetValue(PolygonColorProperty, value); }
        }

        public PolygonDealStage()
        {
            InitializeComponent();
        }

        private static void PolygonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PolygonDealStage stageGraph)
                stageGraph.PolygonsChanged();
        }

        private void PolygonsChanged()
        {
            Log.d(TAG, "PolygonsChanged()");
        }

        /// <summary>
        /// Replaces all four points rather than moving them. For a 200 by 40 control the points are
        /// (0,0), (200,0), (200,40) and (10,40), so the bottom-left corner is pulled 10 units in
        /// and the left edge slants.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;

            // Clearing first keeps the outline at four points; adding without clearing would
            // append them to the previous outline.
            PolygonItem.Points.Clear();
            PolygonItem.Points.Add(new Point(0, 0));
            PolygonItem.Points.Add(new Point(size.Width, 0));
            PolygonItem.Points.Add(new Point(size.Width, size.Height));
            PolygonItem.Points.Add(new Point(10, size.Height));
        }
    }


}
