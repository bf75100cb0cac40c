/*
 * A wrap panel that lets the base class wrap the children first and then reworks the result so
 * that each line fills the available width. Children are grouped into rows by the vertical offsets
 * the base arrange gave them, or into a single row when AlwaysShowMaxColumns is set. The largest
 * count of visible children in any row becomes the slot divisor and the public Columns value. Gaps
 * between panels are recorded as rectangles during horizontal arrange, and OnRender paints
 * whatever rectangles the latest one left with BetweenPanelBrush.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
  public class WrapPanelStretch : WrapPanel, System.ComponentModel.INotifyPropertyChanged
  {
    private const string TAG = "WrapPanelStretch";

    private int _Columns = 0;
    /// <summary>
    /// Column count found by the latest horizontal arrange. The private setter raises
    /// PropertyChanged only when the number actually changes, so bindings can follow it.
    /// </summary>
    public int Columns
    {
      get { return _Columns; }

      private set
      {
        if (_Columns != value)
        {
          _Columns = value;
          OnPropertyChanged("Columns");
        }
      }
    }

    /// <summary>
    /// When true, measure asks only for the largest child's size, and arrange puts every child on
    /// one line at Y 0 with equal slot widths.
    /// </summary>
    public bool AlwaysShowMaxColumns
    {
      get { return (bool)GetValue(AlwaysShowMaxColumnsProperty); }
      set { SetValue(AlwaysShowMaxColumnsProperty, value); }
    }

    public static readonly DependencyProperty AlwaysShowMaxColumnsProperty = DependencyProperty.Register(
      "AlwaysShowMaxColumns",
      typeof(bool),
      typeof(WrapPanelStretch),
      new PropertyMetadata(false, AlwaysShowMaxColumnsChanged
    ));

    /// <summary>
    /// Half the gap between neighbouring panels in equal-width horizontal layouts. Each inner edge
    /// loses this much, so neighbours end up twice this far apart; the default is 2.
    /// </summary>
    public double MarginBetweenPanels
    {
      get { return (double)GetValue(MarginBetweenPanelsProperty); }
      set { SetValue(MarginBetweenPanelsProperty, value); }
    }

    public static readonly DependencyProperty MarginBetweenPanelsProperty = DependencyProperty.Register(
      "MarginBetweenPanels",
      typeof(double),
      typeof(WrapPanelStretch),
      new PropertyMetadata(2d));

    public System.Windows.Media.Brush BetweenPanelBrush
    {
      get { return (System.Windows.Media.Brush)GetValue(BetweenPanelBrushProperty); }
      set { SetValue(BetweenPanelBrushProperty, value); }
    }

    public static readonly DependencyProperty BetweenPanelBrushProperty = DependencyProperty.Register(
      "BetweenPanelBrush",
      typeof(System.Windows.Media.Brush),
      typeof(WrapPanelStretch),
      new PropertyMetadata(null, BetweenPanelBrushChanged
    ));

    /// <summary>
    /// Gap rectangles from the latest horizontal arrange; they are cleared at the start of each one
    /// and read by OnRender.
    /// </summary>
    private List<Rect> RectsBetweenPanel = new List<Rect>();

    ///------------------------------------------------------------------------------
    protected override Size ArrangeOverride(Size finalSize)
    {
      // The base arrange runs first because the row grouping below reads the child offsets it has
      // just assigned; its returned size is passed back unchanged.
      Size baseSize = base.ArrangeOverride(finalSize);

      // A panel with zero width or height keeps the base layout and skips the reworking.
      if (finalSize.Width == 0 || finalSize.Height == 0)
      {
        return baseSize;
      }

      if (Orientation == System.Windows.Controls.Orientation.Horizontal)
      {
        ArrangeHorizontally(finalSize);
      }
      else
      {
        ArrangeVertically(finalSize);
      }

      return baseSize;
    }

    ///------------------------------------------------------------------------------
    protected override Size MeasureOverride(Size constraint)
    {
      // With AlwaysShowMaxColumns, each child is measured against the full constraint and the
      // panel asks for the largest width and the largest height, not their sum. Arrange then
      // divides whatever width it receives among all children. Children of 80 by 20 and 120 by 30
      // give a desired size of 120 by 30.
      if (AlwaysShowMaxColumns)
      {
        double dMaxWidth = 0;
        double dMaxHeight = 0;

        foreach (UIElement element in Children)
        {
          element.Measure(constraint);

          if (element.DesiredSize.Width > dMaxWidth)
          {
            dMaxWidth = element.DesiredSize.Width;
          }

          if (element.DesiredSize.Height > dMaxHeight)
          {
            dMaxHeight = element.DesiredSize.Height;
          }
        }

        return new Size(dMaxWidth, dMaxHeight);
      }
      else
      {
        return base.MeasureOverride(constraint);
      }
    }

    ///------------------------------------------------------------------------------
    private void RecalculateColumns()
    {
      Columns = GetMostColumns(GetRows());
    }

    ///------------------------------------------------------------------------------
    private List<List<UIElement>> GetRows()
    {
      // Figure out how many columns we have
      List<List<UIElement>> listRows = new List<List<UIElement>>();
      List<UIElement> listCurrentRow = null;
      double dLastPositionY = 0;

      // Children are taken in order. Outside AlwaysShowMaxColumns, a new row starts whenever a
      // child sits lower than the first child of the current row, so children the base wrap put on
      // one line share a row. Offsets 0, 0, 40, 40, 40 give rows of two and three.
      foreach (UIElement element in Children)
      {
        if (AlwaysShowMaxColumns)
        {
          if (listCurrentRow == null)
          {
            listCurrentRow = new List<UIElement>();
            listRows.Add(listCurrentRow);
          }

          listCurrentRow.Add(element);
        }
        else
        {
          Vector vOffset = System.Windows.Media.VisualTreeHelper.GetOffset(element);

          if ((dLastPositionY < vOffset.Y) || (listCurrentRow == null))
          {
            listCurrentRow = new List<UIElement>();
            dLastPositionY = vOffset.Y;
            listRows.Add(listCurrentRow);
          }

          listCurrentRow.Add(element);
        }
      }

      return listRows;
    }

    ///------------------------------------------------------------------------------
    private int GetMostColumns(List<List<UIElement>> listRows)
    {
      int iMaxChildrenInAnyRow = 0;

      foreach (var listRow in listRows)
      {
        int iVisibleCount = 0;

        foreach (UIElement element in listRow)
        {
          // A child counts as visible when its desired width or height is positive, so collapsed
          // children, which measure to zero, add no columns.
          if ((element.DesiredSize.Width > 0) || (element.DesiredSize.Height > 0))
          {
            ++iVisibleCount;
          }
        }

        if (iVisibleCount > iMaxChildrenInAnyRow)
        {
          iMaxChildrenInAnyRow = iVisibleCount;
        }
      }

      return iMaxChildrenInAnyRow;
    }

    ///------------------------------------------------------------------------------
    private void ArrangeHorizontally(Size size)
    {
      // Figure out how many columns we have
      List<List<UIElement>> listRows = GetRows();
      int iMaxChildrenInAnyRow = GetMostColumns(listRows);
      bool bForceRecalculation = false;

      RectsBetweenPanel.Clear();

      if (iMaxChildrenInAnyRow > 0)
      {
        int iMaxNumberOfColumns = 0;

        foreach (var listRow in listRows)
        {
          int iNumberOfChildren = 0;

          foreach (var element in listRow)
          {
            // This count needs both desired width and height to be positive. It only decides
            // whether gaps are applied and which visible child is treated as last; the slot
            // divisor stays iMaxChildrenInAnyRow.
            if ((element.DesiredSize.Width > 0) && (element.DesiredSize.Height > 0))
            {
              ++iNumberOfChildren;
            }
          }

          if (iNumberOfChildren > iMaxNumberOfColumns)
          {
            iMaxNumberOfColumns = iNumberOfChildren;
          }
        }

        foreach (var listRow in listRows)
        {
          int iNumberOfChildren = listRow.Count;
          // Every row uses the same slot width, so columns line up across rows; with a width of
          // 300 and three columns, each slot is 100.
          double dWidth = size.Width / iMaxChildrenInAnyRow;
          double dWidthAvailable = 0;
          int iNumberOfSmallChildren = 0;
          bool bEveryChildWidthSmall = IsEveryChildWidthSmall(listRow, dWidth);
          double dPositionXBetweenPanels = 0;

          // If a row's children, at the RenderSize widths they hold before this row is
          // re-arranged, add up to more than the panel width less 20, Columns is left unchanged
          // after this pass.
          if (GetCombinedWithOfAllChildren(listRow) > (size.Width - 20))
          {
            bForceRecalculation = true;
          }

          // Leftover width for the narrower children is needed only when some child is wider than
          // a slot and rows are not forced into equal columns.
          if (!bEveryChildWidthSmall && !AlwaysShowMaxColumns)
          {
            dWidthAvailable = GetCombinedChildWidthForSmallChildren(listRow, size.Width, dWidth, out iNumberOfSmallChildren);
          }

          int iVisibleCount = 0;

          for (int iChild = 0; iChild < iNumberOfChildren; ++iChild)
          {
            UIElement element = listRow[iChild];
            Vector vOffset = System.Windows.Media.VisualTreeHelper.GetOffset(element);
            double dMarginBetweenPanels = 0;

            if (AlwaysShowMaxColumns)
            {
              // With AlwaysShowMaxColumns, every child goes on the top line, whatever row the base
              // wrap gave it.
              vOffset.Y = 0;
            }

            if (bEveryChildWidthSmall || AlwaysShowMaxColumns)
            {
              Rect rectArrange = new Rect(dPositionXBetweenPanels, vOffset.Y, (size.Width / iMaxChildrenInAnyRow), element.RenderSize.Height);

              // Children with no desired size get an empty rect at the origin; they are not
              // counted as visible and do not advance X.
              if ((element.DesiredSize.Width <= 0) && (element.DesiredSize.Height <= 0))
              {
                // don't display it
                rectArrange = new Rect(0, 0, 0, 0);
              }

              if ((iMaxNumberOfColumns >= 2) && (rectArrange.Width > 0))
              {
                // With a width of 300, three columns and a margin of 2: the first panel spans 0 to
                // 98 and gets a gap rect from 98 to 102. The middle panel's gap rect is taken from
                // its full slot edge, 198 to 202, before the panel shrinks to span 102 to 198. The
                // last panel spans 202 to 300. dMarginBetweenPanels adds back what was trimmed, so
                // each slot still advances X by 100.
                if (MarginBetweenPanels > 0)
                {
                  // put a margin between panels
                  if (iVisibleCount == 0)
                  {
                    // The first visible panel loses margin only on its right and owns the gap
                    // rectangle to its right.
                    rectArrange.Width -= MarginBetweenPanels;
                    RectsBetweenPanel.Add(new Rect(rectArrange.Right, rectArrange.Top, MarginBetweenPanels * 2, rectArrange.Height));
                    dMarginBetweenPanels = MarginBetweenPanels;
                  }
                  else if (iVisibleCount < (iMaxNumberOfColumns - 1))
                  {
                    // Middle panels record the gap to their right before shrinking on both sides.
                    RectsBetweenPanel.Add(new Rect(rectArrange.Right - MarginBetweenPanels, rectArrange.Top, MarginBetweenPanels * 2, rectArrange.Height));
                    rectArrange.Width -= (MarginBetweenPanels * 2);
                    rectArrange.X += MarginBetweenPanels;
                    dMarginBetweenPanels = MarginBetweenPanels * 2;
                  }
                  else if (iVisibleCount == (iMaxNumberOfColumns - 1))
                  {
                    // The last visible panel loses margin only on its left and adds no gap
                    // rectangle.
                    rectArrange.Width -= MarginBetweenPanels;
                    rectArrange.X += MarginBetweenPanels;
                    dMarginBetweenPanels = MarginBetweenPanels;
                  }
                }
              }

              if (rectArrange.Width > 0)
              {
                ++iVisibleCount;
              }

              element.Arrange(rectArrange);
              dPositionXBetweenPanels += (rectArrange.Width + dMarginBetweenPanels);
            }
            else if (element.DesiredSize.Width > dWidth)
            {
              // elements with too-big width keep their own width
              Rect rectArrange = new Rect(dPositionXBetweenPanels, vOffset.Y, element.DesiredSize.Width, element.RenderSize.Height);
              element.Arrange(rectArrange);
              dPositionXBetweenPanels += rectArrange.Width;
            }
            else if (element.DesiredSize.Width > 0)
            {
              // Narrower children split the width left by the wide ones equally;
              // iNumberOfSmallChildren is at least one here because this child was counted. Width
              // 300, a slot of 100 and children of 150, 50 and 60 give the two narrow ones 75
              // each.
              Rect rectArrange = new Rect(dPositionXBetweenPanels, vOffset.Y, dWidthAvailable / iNumberOfSmallChildren, element.RenderSize.Height);
              element.Arrange(rectArrange);
              dPositionXBetweenPanels += rectArrange.Width;
            }
            else
            {
              // don't display it
              Rect rectArrange = new Rect(0, 0, 0, 0);
              element.Arrange(rectArrange);
              dPositionXBetweenPanels += rectArrange.Width;
            }
          }
        }
      }

      // Columns is updated only when no row was flagged as too full above.
      if (bForceRecalculation == false)
      {
        Columns = iMaxChildrenInAnyRow;
      }
    }

    ///------------------------------------------------------------------------------
    private static bool IsEveryChildWidthSmall(List<UIElement> listChildren, double dWidth)
    {
      // An empty row counts as all small, which sends it down the equal-width path.
      if ((listChildren == null) || (listChildren.Count == 0))
      {
        return true;
      }

      bool bResult = true;

      foreach (var element in listChildren)
      {
        if (element.DesiredSize.Width > dWidth)
        {
          bResult = false;
          break;
        }
      }

      return bResult;
    }

    ///------------------------------------------------------------------------------
    private static double GetCombinedChildWidthForSmallChildren(List<UIElement> listChildren, double dMaxWidth, double dWidth, out int iNumberOfSmallChildren)
    {
      iNumberOfSmallChildren = 0;

      if ((listChildren == null) || (listChildren.Count == 0))
      {
        return 0;
      }

      // Starts from the full width and subtracts each wide child's desired width; children with
      // zero desired width are neither subtracted nor counted.
      double dResult = dMaxWidth;

      // Get the size of the big child windows, and count the little ones
      foreach (var element in listChildren)
      {
        if (element.DesiredSize.Width > dWidth)
        {
          dResult -= element.DesiredSize.Width;
        }
        else if (element.DesiredSize.Width > 0)
        {
          ++iNumberOfSmallChildren;
        }
      }

      return dResult;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    ///------------------------------------------------------------------------------
    protected void OnPropertyChanged(string sProperty)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
      }
    }

    ///------------------------------------------------------------------------------
    private void ArrangeVertically(Size size)
    {
      // Figure out how many columns we have
      List<List<UIElement>> listRows = GetRows();
      int iMaxChildrenInAnyRow = GetMostColumns(listRows);

      // Vertical layouts are reworked only when no row holds more than one visible child. Each
      // child with positive desired width is then stretched to the full panel width at its
      // base-assigned Y and its desired height; otherwise the base layout stands.
      if (iMaxChildrenInAnyRow == 1)
      {
        foreach (List<UIElement> listRow in listRows)
        {
          // Want to fill the available width on each panel
          foreach (UIElement element in listRow)
          {
            if (element.DesiredSize.Width > 0)
            {
              Vector vOffset = System.Windows.Media.VisualTreeHelper.GetOffset(element);
              Rect rectArrange = new Rect(0, vOffset.Y, size.Width, element.DesiredSize.Height);
              element.Arrange(rectArrange);
            }
          }
        }
      }
    }

    ///------------------------------------------------------------------------------
    private double GetCombinedWithOfAllChildren(List<UIElement> listRow)
    {
      double dResult = 0;

      foreach (var element in listRow)
      {
        // Sums RenderSize rather than DesiredSize, so the result reflects the sizes from the most
        // recent arrange of these children.
        dResult += element.RenderSize.Width;
      }

      return dResult;
    }

    ///------------------------------------------------------------------------------
    private static void AlwaysShowMaxColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Static callback that forwards to the instance. Both measure and arrange are invalidated
      // because MeasureOverride and the arrange path both branch on this flag.
      WrapPanelStretch newObj = d as WrapPanelStretch;

      if (newObj != null)
      {
        newObj.OnAlwaysShowMaxColumnsChanged();
      }
    }

    ///------------------------------------------------------------------------------
    private void OnAlwaysShowMaxColumnsChanged()
    {
      this.InvalidateMeasure();
      this.InvalidateArrange();
    }

    /// <summary>
    /// Called when the control renders (draws) itself.
    /// </summary>
    /// <param name="dc">Drawing context to use.</param>
    ///------------------------------------------------------------------------------
    protected override void OnRender(System.Windows.Media.DrawingContext dc)
    {
      base.OnRender(dc);

      // Gap rectangles are drawn over the base panel background only with a non-null brush whose
      // own Opacity is above zero.
      if ((BetweenPanelBrush != null) && (BetweenPanelBrush.Opacity > 0))
      {
        foreach (var rect in RectsBetweenPanel)
        {
          dc.DrawRectangle(BetweenPanelBrush, null, rect);
        }
      }
    }

    ///------------------------------------------------------------------------------
    private static void BetweenPanelBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      WrapPanelStretch newObj = d as WrapPanelStretch;

      if (newObj != null)
      {
        newObj.BetweenPanelBrushChanged();
      }
    }

    ///------------------------------------------------------------------------------
    private void BetweenPanelBrushChanged()
    {
      // A new brush only needs a redraw, because the gap rectangles from the last arrange do not
      // depend on it.
      this.InvalidateVisual();
    }
  }
}
