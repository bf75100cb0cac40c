/*
 * Runs a modal pattern entry on a 3x3 grid of ellipses. Pressing on the grid starts a pattern,
 * dragging over ellipses adds each one at most once while lines join their centers, and moving
 * with the button released ends it. A finished pattern needs at least six ellipses and, when
 * VerifyTwice is set, must be entered twice identically before Result is filled and the window
 * closes. Separately, the ellipse under each press adds one keypad digit to a running string, and
 * a match with any OptionalBreakNumbers entry closes the dialog at once. ShowPrompt wraps the
 * whole sequence and returns Result.
 */
namespace QuaviRex.Dialogs
{
    using QuaviRex.Database;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public partial class DialogUnlockCode : BaseDialog
    {
        private const string TAG = "DialogUnlockCode";

        /// <summary>
        /// Carries the finished pattern both as grid points and as text; PointsString is computed
        /// once in the constructor, so later edits to Points do not update it, and a null list
        /// gives a null string.
        /// </summary>
        public class UnlockCodeResultResult
        {
            public List<EllipsePoints> Points;
            public string PointsString;

            public UnlockCodeResultResult(List<EllipsePoints> points)
            {
                Points = points;
                PointsString = EllipsePointsToString(Points);
            }
        }

        /// <summary>
        /// Stays null unless a pattern is accepted or a break number matches, the only places it is
        /// assigned, so a dialog closed any other way returns null from ShowPrompt.
        /// </summary>
        public UnlockCodeResultResult Result;
        public bool VerifyTwice = true;

        /// <summary>
        /// Each of the nine brush properties returns the selected brush while its ellipse is in the
        /// pattern being drawn, and the unselected brush otherwise; EllipseBrushChanged raises
        /// notifications under these exact names, so renaming a property means renaming its string
        /// there too.
        /// </summary>
        public SolidColorBrush Ellipse00Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse00) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse01Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse01) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse02Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse02) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse10Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse10) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse11Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse11) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse12Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse12) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse20Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse20) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse21Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse21) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        public SolidColorBrush Ellipse22Brush
        {
            get
            {
                return Selecting != null && Selecting.Contains(Ellipse22) ? SelectedCircleBrush : UnselectedCircleBrush;
            }
        }

        /// <summary>
        /// Selected holds the last finished pattern, Selecting the one being drawn, and
        /// SelectedVerify the first entry kept for comparison when VerifyTwice is set.
        /// </summary>
        private List<Ellipse> Selected;
        private List<Ellipse> Selecting = new List<Ellipse>();
        private List<Ellipse> SelectedVerify = new List<Ellipse>();

        /// <summary>
        /// The rubber band line from the newest selected center to the pointer; it is created once,
        /// reused, and re-added after the canvas is cleared.
        /// </summary>
        private Line CurrentLine;

        private SolidColorBrush SelectedCircleBrush;
        private SolidColorBrush UnselectedCircleBrush;

        /// <summary>
        /// Accepted shortcut digit strings; ShowPrompt copies its list in here before showing the
        /// dialog.
        /// </summary>
        public List<string> OptionalBreakNumbers = new List<string>();
        private List<EllipsePoints> BreakPoints = new List<EllipsePoints>();

        public DialogUnlockCode()
        {
            InitializeComponent();

            DataContext = this;

            // FindResource throws when a key is missing, while the as cast gives null when the
            // resource is not a SolidColorBrush.
            SelectedCircleBrush = FindResource("UnlockCodeSelectedColorBrush") as SolidColorBrush;
            UnselectedCircleBrush = FindResource("UnlockCodeUnselectedColorBrush") as SolidColorBrush;
        }

        private void Ellipse_MouseEnter(object sender, MouseEventArgs e)
        {
            // Requires the left button held, so hovering alone never extends a pattern; an ellipse
            // already in the pattern is skipped.
            Ellipse ellipse = sender as Ellipse;
            if (e.LeftButton == MouseButtonState.Pressed &&
                !Selecting.Contains(ellipse))
            {
                Selecting.Add(ellipse);
                OnSelectingChanged();
            }
        }

        private void CanvasLines_MouseMove(object sender, MouseEventArgs e)
        {
            // Hit tests by position as well, so ellipses crossed while the pointer is over the
            // line canvas are still added; the rubber band is then redrawn to follow the pointer.
            var ellipsMouseOver = e.LeftButton == MouseButtonState.Pressed ? GetEllipseMouseOver() : null;

            if (ellipsMouseOver != null && e.LeftButton == MouseButtonState.Pressed &&
                !Selecting.Contains(ellipsMouseOver))
            {
                Selecting.Add(ellipsMouseOver);
                OnSelectingChanged();
            }

            if (Selecting != null && Selecting.Count > 0)
            {
                UpdateCurrentLine();
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Release is noticed on the next move with the button up, not on a button up event;
            // the pattern list is handed to Selected and replaced by a fresh list before
            // OnUnlockCodeCompleted reads Selected.
            if (e.LeftButton == MouseButtonState.Released && Selecting.Count > 0)
            {
                Selected = Selecting;
                Selecting = new List<Ellipse>();

                OnUnlockCodeCompleted();
                OnSelectingChanged();
            }

            if (Selecting != null && Selecting.Count > 0)
            {
                UpdateCurrentLine();
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every press restarts the pattern, discarding lines left from an unfinished or
            // rejected entry.
            Selecting.Clear();
            OnSelectingChanged();

            var ellipsMouseOver = e.LeftButton == MouseButtonState.Pressed ? GetEllipseMouseOver() : null;

            if (ellipsMouseOver != null && e.LeftButton == MouseButtonState.Pressed &&
                !Selecting.Contains(ellipsMouseOver))
            {
                Selecting.Add(ellipsMouseOver);
                OnSelectingChanged();

                // Only the ellipse under the press feeds the break digits, not ellipses reached by
                // dragging; presses on 0,0 then 1,1 make BreakNumber "1" then "15", since a null
                // string plus "1" is "1".
                BreakPoints.Add(EllipseToPoint(ellipsMouseOver));
                BreakNumber += EllipsePointToPhoneNumberValue(EllipseToPoint(ellipsMouseOver));
            }
        }

        /// <summary>
        /// Tests each ellipse child of GridCircles against its bounding rectangle, so corners
        /// outside the drawn circle also count; the first hit wins and null means the pointer is
        /// over none.
        /// </summary>
        private Ellipse GetEllipseMouseOver()
        {
            Ellipse ellipseMouseOver = null;

            // The pointer is measured against CanvasLines while ellipse positions are relative to
            // GridCircles, so both panels need the same origin for hits to line up.
            Point mousePosition = Mouse.GetPosition(CanvasLines);

            foreach (var child in GridCircles.Children)
            {
                if (child is Ellipse)
                {
                    Ellipse ellipse = child as Ellipse;
                    Point ellipsePosition = PositionOfEllipse(ellipse);
                    Rect rect = new Rect(ellipsePosition, new Point(ellipsePosition.X + ellipse.ActualWidth, ellipsePosition.Y + ellipse.ActualHeight));

                    if (rect.Contains(mousePosition))
                    {
                        ellipseMouseOver = ellipse;
                        break;
                    }
                }
            }

            return ellipseMouseOver;
        }

        private void OnSelectingChanged()
        {
            // An empty pattern clears every canvas child, including the rubber band line, and
            // resets all brushes.
            if (Selecting.Count == 0)
            {
                // Remove all lines
                CanvasLines.Children.Clear();
                EllipseBrushChanged();
                return;
            }

            // Only the segment between the last two ellipses is added, so this must run after each
            // single Add; adding two ellipses before one call would leave a gap in the drawn path.
            if (Selecting.Count >= 2)
            {
                Ellipse ellipse0 = Selecting[Selecting.Count - 2];
                Ellipse ellipse = Selecting[Selecting.Count - 1];

                Line line = new Line();

                line.Stroke = SelectedCircleBrush;
                line.StrokeThickness = 2;

                Point position0 = PositionOfEllipse(ellipse0);
                Point position = PositionOfEllipse(ellipse);

                // Moves from the top left corner to the center, so an ellipse at 40,40 sized 20 by
                // 20 is joined at 50,50.
                position0.X += ellipse0.ActualWidth / 2;
                position0.Y += ellipse0.ActualHeight / 2;

                position.X += ellipse.ActualWidth / 2;
                position.Y += ellipse.ActualHeight / 2;

                line.X1 = position0.X;
                line.Y1 = position0.Y;
                line.X2 = position.X;
                line.Y2 = position.Y;

                CanvasLines.Children.Add(line);
            }

            UpdateCurrentLine();
            EllipseBrushChanged();
        }

        private void EllipseBrushChanged()
        {
            OnPropertyChanged("Ellipse00Brush");
            OnPropertyChanged("Ellipse01Brush");
            OnPropertyChanged("Ellipse02Brush");

            OnPropertyChanged("Ellipse10Brush");
            OnPropertyChanged("Ellipse11Brush");
            OnPropertyChanged("Ellipse12Brush");

            OnPropertyChanged("Ellipse20Brush");
            OnPropertyChanged("Ellipse21Brush");
            OnPropertyChanged("Ellipse22Brush");
        }

        private void UpdateCurrentLine()
        {
            if (Selecting == null)
                return;

            if (Selecting.Count == 0)
            {
                if (CanvasLines.Children.Contains(CurrentLine))
                {
                    CanvasLines.Children.Remove(CurrentLine);
                }

                return;
            }

            if (CurrentLine == null)
            {
                CurrentLine = new Line();
                CurrentLine.Stroke = SelectedCircleBrush;
                CurrentLine.StrokeThickness = 2;
            }

            Ellipse ellipse = Selecting[Selecting.Count - 1];
            Point position = PositionOfEllipse(ellipse);
            // Runs from the center of the newest ellipse to the current pointer position on
            // CanvasLines.
            Point mousePosition = Mouse.GetPosition(CanvasLines);

            position.X += ellipse.ActualWidth / 2;
            position.Y += ellipse.ActualHeight / 2;

            CurrentLine.X1 = position.X;
            CurrentLine.Y1 = position.Y;
            CurrentLine.X2 = mousePosition.X;
            CurrentLine.Y2 = mousePosition.Y;

            if (!CanvasLines.Children.Contains(CurrentLine))
            {
                CanvasLines.Children.Add(CurrentLine);
            }
        }

        private Point PositionOfEllipse(Ellipse ellipse)
        {
            // Gives the ellipse's top left corner in GridCircles coordinates; the ellipse must be
            // a descendant of GridCircles or TransformToAncestor throws.
            return ellipse.TransformToAncestor(GridCircles).Transform(new Point(0, 0));
        }

        private void OnUnlockCodeCompleted()
        {
            // Patterns with fewer than six ellipses are rejected; the prompt text is reset and the
            // lines are cleared.
            if (Selected.Count < 6)
            {
                TextBlockDescription.Text = App.GetString("UnlockCodeDescription");
                Selected.Clear();
                OnSelectingChanged();
            }
            else
            {
                if (VerifyTwice)
                {
                    // The first valid entry is kept in SelectedVerify and the user is asked to
                    // repeat it.
                    if (SelectedVerify.Count == 0)
                    {
                        SelectedVerify.AddRange(Selected);
                        TextBlockDescription.Text = App.GetString("RepeatUnlockCode");
                        Selected.Clear();
                        OnSelectingChanged();
                    }
                    else
                    {
                        bool matches = false;

                        // Patterns match only with the same length and the same ellipse objects in
                        // the same order; 0,0 0,1 0,2 1,2 2,2 2,1 entered twice matches, but the
                        // same six in reverse order does not.
                        if (Selected.Count == SelectedVerify.Count)
                        {
                            int count = Selected.Count;

                            matches = true;

                            for (int i = 0; i < count; ++i)
                            {
                                if (Selected[i] != SelectedVerify[i])
                                {
                                    matches = false;
                                    break;
                                }
                            }
                        }

                        if (!matches)
                        {
                            TextBlockDescription.Text = App.GetString("UnlockCodeNoMatch");
                            // Clearing SelectedVerify makes the next pattern count as a new first
                            // entry, so both entries must be made again.
                            SelectedVerify.Clear();
                        }
                        else
                        {
                            // The second entry, now in Selected, becomes the result.
                            Result = new UnlockCodeResultResult(SelectedPoints);
                            Close();
                        }
                    }
                }
                else
                {
                    Result = new UnlockCodeResultResult(SelectedPoints);
                    Close();
                }
            }
        }

        /// <summary>
        /// Maps the finished pattern to grid points in drawing order; it is null when there is
        /// none, which the accept paths exclude since they require at least six ellipses.
        /// </summary>
        private List<EllipsePoints> SelectedPoints
        {
            get
            {
                if (Selected == null || Selected.Count == 0)
                {

                    return null;
                }

                List<EllipsePoints> ellipsePoints = new List<EllipsePoints>();

                foreach (Ellipse ellipse in Selected)
                {
                    ellipsePoints.Add(EllipseToPoint(ellipse));
                }

                return ellipsePoints;
            }
        }

        /// <summary>
        /// Maps by the ellipse's Name; any name outside the nine listed falls back to
        /// EllipsePoint00.
        /// </summary>
        private EllipsePoints EllipseToPoint(Ellipse ellipse)
        {
            EllipsePoints point = EllipsePoints.EllipsePoint00;

            switch (ellipse.Name)
            {
                case "Ellipse00":
                    point = EllipsePoints.EllipsePoint00;
                    break;
                case "Ellipse01":
                    point = EllipsePoints.EllipsePoint01;
                    break;
                case "Ellipse02":
                    point = EllipsePoints.EllipsePoint02;
                    break;

                case "Ellipse10":
                    point = EllipsePoints.EllipsePoint10;
                    break;
                case "Ellipse11":
                    point = EllipsePoints.EllipsePoint11;
                    break;
                case "Ellipse12":
                    point = EllipsePoints.EllipsePoint12;
                    break;

                case "Ellipse20":
                    point = EllipsePoints.EllipsePoint20;
                    break;
                case "Ellipse21":
                    point = EllipsePoints.EllipsePoint21;
                    break;
                case "Ellipse22":
                    point = EllipsePoints.EllipsePoint22;
                    break;
            }

            return point;
        }


        /// <summary>
        /// Numbered row by row in the same order as the keypad mapping below, so the values run 0
        /// to 8 and each equals its keypad digit minus one.
        /// </summary>
        public enum EllipsePoints
        {
            EllipsePoint00 = 0, EllipsePoint01, EllipsePoint02,
            EllipsePoint10, EllipsePoint11, EllipsePoint12,
            EllipsePoint20, EllipsePoint21, EllipsePoint22
        }

        /// <summary>
        /// Joins cells as space separated pairs, so 00, 11, 22 gives "0,0 1,1 2,2"; an empty list
        /// gives an empty string and a null list gives null.
        /// </summary>
        public static string EllipsePointsToString(List<EllipsePoints> list)
        {
            string sz = null;

            if (list != null)
            {
                sz = "";

                foreach (EllipsePoints point in list)
                {
                    if (sz.Length > 0)
                        sz += " ";

                    switch (point)
                    {
                        case EllipsePoints.EllipsePoint00:
                            sz += "0,0";
                            break;
                        case EllipsePoints.EllipsePoint01:
                            sz += "0,1";
                            break;
                        case EllipsePoints.EllipsePoint02:
                            sz += "0,2";
                            break;

                        case EllipsePoints.EllipsePoint10:
                            sz += "1,0";
                            break;
                        case EllipsePoints.EllipsePoint11:
                            sz += "1,1";
                            break;
                        case EllipsePoints.EllipsePoint12:
                            sz += "1,2";
                            break;

                        case EllipsePoints.EllipsePoint20:
                            sz += "2,0";
                            break;
                        case EllipsePoints.EllipsePoint21:
                            sz += "2,1";
                            break;
                        case EllipsePoints.EllipsePoint22:
                            sz += "2,2";
                            break;
                    }
                }
            }

            return sz;
        }

        /// <summary>
        /// Maps each cell to a phone keypad digit, row by row from 1 at the top left to 9 at the
        /// bottom right; EllipsePoint12 gives "6".
        /// </summary>
        public static string EllipsePointToPhoneNumberValue(EllipsePoints point)
        {
            string sz = null;

            switch (point)
            {
                case EllipsePoints.EllipsePoint00:
                    sz = "1";
                    break;
                case EllipsePoints.EllipsePoint01:
                    sz = "2";
                    break;
                case EllipsePoints.EllipsePoint02:
                    sz = "3";
                    break;

                case EllipsePoints.EllipsePoint10:
                    sz = "4";
                    break;
                case EllipsePoints.EllipsePoint11:
                    sz = "5";
                    break;
                case EllipsePoints.EllipsePoint12:
                    sz = "6";
                    break;

                case EllipsePoints.EllipsePoint20:
                    sz = "7";
                    break;
                case EllipsePoints.EllipsePoint21:
                    sz = "8";
                    break;
                case EllipsePoints.EllipsePoint22:
                    sz = "9";
                    break;
            }

            return sz;
        }

        /// <summary>
        /// Concatenates the digits in order, so 00, 11, 22 gives "159"; a null list throws when
        /// enumerated.
        /// </summary>
        public static string EllipsePointsToPhoneNumberValue(List<EllipsePoints> list)
        {
            string sz = "";

            foreach (EllipsePoints point in list)
            {
                sz += EllipsePointToPhoneNumberValue(point);
            }

            return sz;
        }

        private string _BreakNumber;
        /// <summary>
        /// Setting it re-checks the break numbers, so each appended digit can close the dialog at
        /// once.
        /// </summary>
        private string BreakNumber
        {
            get
            {
                return _BreakNumber;
            }
            set
            {
                _BreakNumber = value;
                OnBreakNumberChanged();
            }
        }

        private void OnBreakNumberChanged()
        {
            if (OptionalBreakNumbers != null && OptionalBreakNumbers.Count > 0)
            {
                // The whole accumulated string must equal an entry exactly; presses giving "15"
                // match "15" but not "159".
                if (OptionalBreakNumbers.Contains(BreakNumber))
                {
                    // The result holds the pressed points and skips both the six ellipse minimum
                    // and the repeat check.
                    Result = new UnlockCodeResultResult(BreakPoints);
                    Close();
                }
            }
        }

        public static UnlockCodeResultResult ShowPrompt(Window owner, bool bVerifyTwice)
        {
            return ShowPrompt(owner, bVerifyTwice, null);
        }

        public static UnlockCodeResultResult ShowPrompt(Window owner, bool bVerifyTwice, List<string> listOptionalBreakNumbers)
        {
            DialogUnlockCode dialog = new DialogUnlockCode();

            // A null or empty list leaves OptionalBreakNumbers empty, which turns the break check
            // off.
            if (listOptionalBreakNumbers != null && listOptionalBreakNumbers.Count > 0)
            {
                dialog.OptionalBreakNumbers.AddRange(listOptionalBreakNumbers);
            }
            
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            dialog.VerifyTwice = bVerifyTwice;

            // Grays out parent window and waits for result.
            dialog.ShowDialog();

            return dialog.Result;
        }
    }
}
