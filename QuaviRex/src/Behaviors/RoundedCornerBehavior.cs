/*
 * Attached properties on a FrameworkElement turn on rounded corners and optional corner arcs.
 * Setting IsEnabled to true adds a RoundedCornerBehavior to the element's Interaction behaviors
 * after copying the four corner flags and the brush into it, and setting it to false removes that
 * behavior. Once attached, the behavior saves the element's current clip and installs a
 * RectangleGeometry clip whose radius comes from the app resource RoundedCornerRadius. It
 * recomputes that clip on every SizeChanged. While any corner flag is set, a private adorner on
 * the element's adorner layer strokes a quarter arc at each chosen corner, and a flag change
 * copies the values again and redraws it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

using Microsoft.Xaml.Behaviors;

namespace QuaviRex.Behaviors
{
    /// <summary>
    /// Attached properties that add, update or remove a RoundedCornerBehavior on a
    /// FrameworkElement.
    /// </summary>
    public static class RoundedCornerBehaviorExtensions
    {
        /// <summary>
        /// The change callback runs only when the value really changes, so setting false on an
        /// element that was never enabled does nothing.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(false, OnIsEnabledChanged));

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Elements that are not FrameworkElements are ignored, because behaviors attach to
        /// FrameworkElement here.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement frameworkElement)
            {
                RoundedCornerBehavior behavior = null;

                // An existing behavior is refreshed from the current attached values first. Only
                // the first RoundedCornerBehavior found is used.
                var behaviors = Interaction.GetBehaviors(frameworkElement);
                foreach (Behavior item in behaviors)
                {
                    if (item is RoundedCornerBehavior)
                    {
                        behavior = (RoundedCornerBehavior)item;
                        UpdateRoundedCornerBehavior((RoundedCornerBehavior) item, d);
                        break;
                    }
                }

                // The new value arrives boxed and is unboxed to pick between adding and removing.
                if ((bool) e.NewValue)
                {
                    // A new behavior is added only when none exists, so enabling twice does not
                    // create duplicates.
                    if (behavior == null)
                    {
                        behavior = new RoundedCornerBehavior();

                        // Values are copied before Add, so the flags and brush are already in
                        // place when the behavior attaches and runs its first UpdateCornerRadius.
                        UpdateRoundedCornerBehavior(behavior, d);

                        behaviors.Add(behavior);
                    }
                }
                else
                {
                    if (behavior != null)
                    {
                        // Removing the behavior detaches it, and OnDetaching puts back the saved
                        // clip and removes any adorner.
                        behaviors.Remove(behavior);
                    }
                }
            }
        }

        /// <summary>
        /// Each corner flag defaults to false and shares one change callback. This one selects the
        /// arc drawn at the left and bottom edges.
        /// </summary>
        public static readonly DependencyProperty IsBorderBLProperty = DependencyProperty.RegisterAttached("IsBorderBL", typeof(bool), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(false, OnIsBorderChanged));

        public static void SetIsBorderBL(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBorderBLProperty, value);
        }

        public static bool GetIsBorderBL(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBorderBLProperty);
        }

        /// <summary>
        /// Selects the arc drawn at the right and bottom edges.
        /// </summary>
        public static readonly DependencyProperty IsBorderBRProperty = DependencyProperty.RegisterAttached("IsBorderBR", typeof(bool), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(false, OnIsBorderChanged));
        public static void SetIsBorderBR(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBorderBRProperty, value);
        }

        public static bool GetIsBorderBR(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBorderBRProperty);
        }

        /// <summary>
        /// Selects the arc drawn at the left and top edges.
        /// </summary>
        public static readonly DependencyProperty IsBorderULProperty = DependencyProperty.RegisterAttached("IsBorderUL", typeof(bool), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(false, OnIsBorderChanged));

        public static void SetIsBorderUL(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBorderULProperty, value);
        }

        public static bool GetIsBorderUL(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBorderULProperty);
        }

        /// <summary>
        /// Selects the arc drawn at the right and top edges.
        /// </summary>
        public static readonly DependencyProperty IsBorderURProperty = DependencyProperty.RegisterAttached("IsBorderUR", typeof(bool), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(false, OnIsBorderChanged));

        public static void SetIsBorderUR(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBorderURProperty, value);
        }

        public static bool GetIsBorderUR(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBorderURProperty);
        }

        /// <summary>
        /// Corner flags affect only a behavior that is already attached. Otherwise they are read
        /// when IsEnabled adds one.
        /// </summary>
        private static void OnIsBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement frameworkElement)
            {
                Behavior behavior = null;

                var behaviors = Interaction.GetBehaviors(frameworkElement);
                foreach (var item in behaviors)
                {
                    if (item is RoundedCornerBehavior)
                    {
                        behavior = item;
                        break;
                    }
                }

                // A flag change on an element with no behavior yet is left in the attached
                // property until IsEnabled reads it.
                if (behavior != null)
                {
                    if ((behavior is RoundedCornerBehavior fcba))
                    {
                        // All four flags and the brush are copied again, not just the flag that
                        // changed. UpdateCornerRadius then rebuilds the clip and adds, updates or
                        // removes the adorner to match.
                        UpdateRoundedCornerBehavior(fcba, d);

                        fcba.UpdateCornerRadius();
                    }
                }
            }
        }

        /// <summary>
        /// Copies every attached value onto the behavior's public fields. With a null behavior or
        /// element it does nothing.
        /// </summary>
        private static void UpdateRoundedCornerBehavior(RoundedCornerBehavior behavior, DependencyObject d)
        {
            if (behavior != null && d != null)
            {
                behavior.IncludeBorderBL = GetIsBorderBL(d);
                behavior.IncludeBorderBR = GetIsBorderBR(d);
                behavior.IncludeBorderUL = GetIsBorderUL(d);
                behavior.IncludeBorderUR = GetIsBorderUR(d);
                behavior.BorderBrush = GetBorderBrush(d);
            }
        }

        /// <summary>
        /// This has no change callback. A new brush is copied in on the next IsEnabled or corner
        /// flag change.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.RegisterAttached("BorderBrush", typeof(Brush), typeof(RoundedCornerBehaviorExtensions), new PropertyMetadata(Brushes.Black));

        public static Brush GetBorderBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(BorderBrushProperty);
        }

        public static void SetBorderBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(BorderBrushProperty, value);
        }
    }

    /// <summary>
    /// Clips the element to a rounded rectangle using the app resource RoundedCornerRadius. It can
    /// also draw an arc at each chosen corner through an adorner.
    /// </summary>
    public class RoundedCornerBehavior : Behavior<FrameworkElement>
    {
        public double CornerRadius;
        /// <summary>
        /// Black to start, and replaced by the attached BorderBrush value, which also defaults to
        /// black.
        /// </summary>
        public Brush BorderBrush = Brushes.Black;
        /// <summary>
        /// The clip the element had before attach. It may be null, in which case detaching clears
        /// the clip.
        /// </summary>
        private Geometry OldGeometry;

        public bool IncludeBorderBL;
        public bool IncludeBorderBR;
        public bool IncludeBorderUL;
        public bool IncludeBorderUR;

        /// <summary>
        /// Created only while at least one corner flag is set, and removed again when none are.
        /// </summary>
        private RoundedCornerAdorner _adorner;
        private AdornerLayer _adornerLayer;

        private class RoundedCornerAdorner : Adorner
        {
            public double Radius { get; set; }
            public Brush Stroke { get; set; } = Brushes.Black;
            /// <summary>
            /// The adorner is always built or updated with 0.4, so this default is replaced.
            /// </summary>
            public double StrokeThickness { get; set; } = 1.0;
            public bool IncludeBorderBL { get; set; }
            public bool IncludeBorderBR { get; set; }
            public bool IncludeBorderUL { get; set; }
            public bool IncludeBorderUR { get; set; }

            public RoundedCornerAdorner(UIElement adornedElement) : base(adornedElement)
            {
                // Not hit-testable, so mouse input reaches the adorned element.
                this.IsHitTestVisible = false;
            }

            /// <summary>
            /// Draws only strokes, one open figure per chosen corner. The clip itself comes from
            /// the RectangleGeometry, not from this method.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                double w = AdornedElement.RenderSize.Width;
                double h = AdornedElement.RenderSize.Height;

                // An element with no size yet draws nothing, and the next InvalidateVisual tries
                // again.
                if (w <= 0 || h <= 0)
                    return;

                // The radius is clamped to half the smaller side. For example, 8 on a 10x40
                // element gives 5.
                double r = Math.Min(Radius, Math.Min(w / 2.0, h / 2.0));

                // With the 0.4 stroke, half is 0.2.
                double half = StrokeThickness / 2.0;

                // The rectangle is inset by half the stroke, so the stroke stays inside the
                // element's bounds.
                Rect rect = new Rect(half, half, Math.Max(0, w - StrokeThickness), Math.Max(0, h - StrokeThickness));

                // Round caps and joins keep the ends of each short arc from looking cut off.
                Pen pen = new Pen(Stroke, StrokeThickness)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round
                };

                // A zero or negative radius leaves no arc to draw.
                if (r <= 0)
                    return;

                // For a 100x50 element with radius 8 and stroke 0.4, rect is (0.2, 0.2, 99.6,
                // 49.6). This arc then runs from (8.2, 49.8) on the bottom edge to (0.2, 41.8) on
                // the left edge.
                if (IncludeBorderBL)
                {
                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext ctx = geom.Open())
                    {
                        // Each corner is one quarter arc from the horizontal edge to the vertical
                        // edge. The sweep direction varies by corner so the arc follows the
                        // rounded clip.
                        Point start = new Point(rect.Left + r, rect.Bottom);
                        Point end = new Point(rect.Left, rect.Bottom - r);
                        // The figure is neither filled nor closed, so only the stroke of the arc
                        // appears.
                        ctx.BeginFigure(start, false, false);
                        // An arc of radius r with no rotation and no large arc, stroked and
                        // without a smooth join.
                        ctx.ArcTo(end, new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                    }
                    // A frozen geometry cannot change afterward, so it can be handed to the
                    // drawing context as it is.
                    geom.Freeze();
                    drawingContext.DrawGeometry(null, pen, geom);
                }

                if (IncludeBorderBR)
                {
                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext ctx = geom.Open())
                    {
                        // Mirrors the first corner: from the bottom edge r in from the right to
                        // the right edge r up.
                        Point start = new Point(rect.Right - r, rect.Bottom);
                        Point end = new Point(rect.Right, rect.Bottom - r);
                        ctx.BeginFigure(start, false, false);
                        ctx.ArcTo(end, new Size(r, r), 0, false, SweepDirection.Counterclockwise, true, false);
                    }
                    geom.Freeze();
                    drawingContext.DrawGeometry(null, pen, geom);
                }

                if (IncludeBorderUL)
                {
                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext ctx = geom.Open())
                    {
                        // Starts on the top edge r in from the left and ends on the left edge r
                        // down.
                        Point start = new Point(rect.Left + r, rect.Top);
                        Point end = new Point(rect.Left, rect.Top + r);
                        ctx.BeginFigure(start, false, false);
                        ctx.ArcTo(end, new Size(r, r), 0, false, SweepDirection.Counterclockwise, true, false);
                    }
                    geom.Freeze();
                    drawingContext.DrawGeometry(null, pen, geom);
                }

                if (IncludeBorderUR)
                {
                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext ctx = geom.Open())
                    {
                        // Starts on the top edge r in from the right and ends on the right edge r
                        // down.
                        Point start = new Point(rect.Right - r, rect.Top);
                        Point end = new Point(rect.Right, rect.Top + r);
                        ctx.BeginFigure(start, false, false);
                        ctx.ArcTo(end, new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                    }
                    geom.Freeze();
                    drawingContext.DrawGeometry(null, pen, geom);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // The previous clip is restored on detach, and also when the radius is zero or less.
            this.OldGeometry = this.AssociatedObject.Clip;

            // Unsubscribed in OnDetaching, so a removed behavior no longer changes the clip.
            this.AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;

            // This can be null before the element has an adorner layer above it, so
            // UpdateCornerRadius tries again.
            this._adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);

            // If the element is not laid out yet, ActualWidth and ActualHeight are 0 and the clip
            // rectangle stays empty until the first SizeChanged.
            UpdateCornerRadius();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;

            // Put back before the adorner is removed. A null saved clip clears the rounded clip.
            this.AssociatedObject.Clip = this.OldGeometry;

            if (this._adornerLayer != null && this._adorner != null)
            {
                _adornerLayer.Remove(this._adorner);
                this._adorner = null;
            }
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCornerRadius();
        }

        /// <summary>
        /// Called on attach, on every SizeChanged and after a corner flag change. It rebuilds the
        /// clip and keeps the adorner in step with the flags.
        /// </summary>
        public void UpdateCornerRadius()
        {
            // FindResource throws if the resource is missing. The value must be a double.
            double radius = (double)App.CurrentApp.FindResource("RoundedCornerRadius");

            if (_adornerLayer == null)
            {
                // A layer missing at attach is looked up again on each call, so the arcs appear
                // once one exists.
                _adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
            }

            // A zero or negative radius turns the effect off: only a non-null saved clip is put
            // back, and any adorner is removed.
            if (radius <= 0)
            {
                if (this.OldGeometry != null && this.OldGeometry != this.AssociatedObject.Clip)
                {
                    this.AssociatedObject.Clip = this.OldGeometry;
                }

                if (_adornerLayer != null && _adorner != null)
                {
                    _adornerLayer.Remove(_adorner);
                    _adorner = null;
                }

                return;
            }

            // An existing RectangleGeometry clip, even one set before attach, is changed in place
            // instead of replaced.
            RectangleGeometry rectangleGeometry = this.AssociatedObject.Clip as RectangleGeometry;
            // Marks a geometry built here, which must be assigned. An existing clip is edited in
            // place, so it is not assigned again.
            bool bNew = false;
            if (rectangleGeometry == null)
            {
                rectangleGeometry = new RectangleGeometry();
                bNew = true;
            }

            // The radius is used unclamped here, and the adorner clamps it for drawing.
            rectangleGeometry.RadiusX = radius;
            rectangleGeometry.RadiusY = radius;
            // The clip tracks the actual size, because this runs on every SizeChanged.
            rectangleGeometry.Rect = new Rect(0, 0, Math.Max(0, this.AssociatedObject.ActualWidth), Math.Max(0, this.AssociatedObject.ActualHeight));

            if (bNew)
            {
                this.AssociatedObject.Clip = rectangleGeometry;
            }

            if (IncludeBorderBL || IncludeBorderBR || IncludeBorderUL || IncludeBorderUR)
            {
                try
                {
                    // The outline stroke is fixed at 0.4, whatever the brush.
                    double dStrokeThickness = 0.4;

                    // Without an adorner layer, no arcs are drawn on this call, but the clip still
                    // applies.
                    if (_adornerLayer != null)
                    {
                        if (_adorner == null)
                        {
                            // The first call with a flag set creates and adds the adorner. Later
                            // calls reuse it.
                            _adorner = new RoundedCornerAdorner(this.AssociatedObject) {
                                Radius = radius,
                                Stroke = this.BorderBrush,
                                StrokeThickness = dStrokeThickness,
                            };
                            _adorner.IncludeBorderBL = this.IncludeBorderBL;
                            _adorner.IncludeBorderBR = this.IncludeBorderBR;
                            _adorner.IncludeBorderUL = this.IncludeBorderUL;
                            _adorner.IncludeBorderUR = this.IncludeBorderUR;
                            _adornerLayer.Add(_adorner);
                        }
                        else
                        {
                            // Every value is copied on each call, because the flags, brush and
                            // radius may all have changed since the adorner was made.
                            _adorner.Radius = radius;
                            _adorner.Stroke = this.BorderBrush;
                            _adorner.StrokeThickness = dStrokeThickness;
                            _adorner.IncludeBorderBL = this.IncludeBorderBL;
                            _adorner.IncludeBorderBR = this.IncludeBorderBR;
                            _adorner.IncludeBorderUL = this.IncludeBorderUL;
                            _adorner.IncludeBorderUR = this.IncludeBorderUR;
                            // Forces OnRender to run again with the new values, since these plain
                            // properties do not trigger a redraw.
                            _adorner.InvalidateVisual();
                        }
                    }
                }
                catch
                {
                }
            }
            else if (_adornerLayer != null && _adorner != null)
            {
                // Reached when every corner flag is false, so arcs from an earlier setting do not
                // remain.
                _adornerLayer.Remove(_adorner);
                _adorner = null;
            }
        }
    }
}
