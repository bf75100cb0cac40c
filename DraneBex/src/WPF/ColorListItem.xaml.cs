/*
 * A square user control that shows up to four colours from its Colors list, exposing them as
 * Color1–Color4 plus four visibility flags for XAML bindings. Setting Colors, whether through the
 * property or the dependency-property callback, reruns UpdateColors. UpdateColors refills the four
 * colours and raises PropertyChanged for them and for the visibility properties, so bound elements
 * refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace DraneBex.WPF
{
	public partial class ColorListItem : UserControl, INotifyPropertyChanged
	{
    private const string TAG = "ColorListItem";

		public ColorListItem()
		{
			this.InitializeComponent();
			UpdateColors();
		}

		/// <summary>
		/// Fills Color1–Color4 by index. A slot past the end of Colors, or every slot when Colors
		/// is null, gets fully transparent black, except slot 0, which falls back to light gray
		/// (208,208,208). For example, [Red, Blue] gives Red, Blue, transparent, transparent, while
		/// null or an empty list gives gray, transparent, transparent, transparent.
		/// </summary>
		private void UpdateColors()
		{
			int nColors = 0;
			int nCurrent = 0;
			Color color = Color.FromArgb(0, 0, 0, 0);
			Color color2 = Color.FromArgb(0, 0, 0, 0);
			Color colorDefault = Color.FromRgb(208, 208, 208);

			if (Colors != null)
				nColors = Colors.Count;
			if (nColors < 1)
				nColors = 1;
			if (nColors > 4)
				nColors = 4;
			nCurrent = 0;

			for (int nLoop = 0; nLoop < 4; nLoop++)
			{
				if (Colors != null && nLoop >= 0 && nLoop < Colors.Count)
					color2 = (Color)Colors[nLoop];
				else
					color2 = color;

				// Slot 0 also turns gray when the first listed colour is itself transparent black,
				// because the comparison cannot tell it from a missing entry.
				if (nLoop == 0 && color2 != color)
					Color1 = color2;
				else if (nLoop == 0)
					Color1 = colorDefault;
				else if (nLoop == 1)
					Color2 = color2;
				else if (nLoop == 2)
					Color3 = color2;
				else if (nLoop == 3)
					Color4 = color2;
			}

			// Color1–Color4 are plain auto-properties that raise nothing themselves, so bindings
			// see new values only through these notifications.
			OnPropertyChanged("Color1");
			OnPropertyChanged("Color2");
			OnPropertyChanged("Color3");
			OnPropertyChanged("Color4");
			OnPropertyChanged("VisibilityCategory1");
			OnPropertyChanged("VisibilityCategory2");
			OnPropertyChanged("VisibilityCategory3");
			OnPropertyChanged("VisibilityCategory4");
		}

		public static readonly DependencyProperty ColorsProperty =
			DependencyProperty.Register("Colors",
			typeof(IList<Color>), typeof(ColorListItem),
			new PropertyMetadata(null, new PropertyChangedCallback(OnColorsChanged)));

		private static void OnColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ColorListItem)d).ColorsChanged();
		}

		private void ColorsChanged()
		{
			UpdateColors();
		}

    /// <summary>
    /// The setter skips an identical reference; adding to or removing from the same list instance
    /// triggers no update.
    /// </summary>
    public IList<Color> Colors
		{
			get { return (IList<Color>)GetValue(ColorsProperty); }
			set
			{
				if (Colors != value)
				{
					SetValue(ColorsProperty, value);
					ColorsChanged();
				}
			}
		}

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string sProperty)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
    }



		public Color Color1 { get; set; }
		public Color Color2 { get; set; }
		public Color Color3 { get; set; }
		public Color Color4 { get; set; }

		/// <summary>
		/// For counts 0 to 4 exactly one visibility property is Visible, and null counts as 0,
		/// which shows the first one; with more than four colours all four are Collapsed.
		/// </summary>
		public Visibility VisibilityCategory1
		{
			get
			{
				if (Colors != null && Colors.Count > 1)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Visibility VisibilityCategory2
		{
			get
			{
				if (Colors == null || Colors.Count != 2)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Visibility VisibilityCategory3
		{
			get
			{
				if (Colors == null || Colors.Count != 3)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Visibility VisibilityCategory4
		{
			get
			{
				if (Colors == null || Colors.Count != 4)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

    /// <summary>
    /// Keeps the control square. Unbounded in both directions gives 32×32, bounded in both uses the
    /// smaller side (50×20 gives 20×20), and bounded in one uses that side.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      Size sizeDesired = Size.Empty;

      if (System.Double.IsInfinity(constraint.Height) && System.Double.IsInfinity(constraint.Width))
        sizeDesired = new Size(32, 32);
      else if (!System.Double.IsInfinity(constraint.Height) && !System.Double.IsInfinity(constraint.Width))
        sizeDesired = new Size(Math.Min(constraint.Width, constraint.Height), Math.Min(constraint.Width, constraint.Height));
      else if (!System.Double.IsInfinity(constraint.Height))
        sizeDesired = new Size(constraint.Height, constraint.Height);
      else if (!System.Double.IsInfinity(constraint.Width))
        sizeDesired = new Size(constraint.Width, constraint.Width);

      // LayoutRoot is sized explicitly before measuring so its content lays out inside the same
      // square.
      LayoutRoot.Width = sizeDesired.Width;
      LayoutRoot.Height = sizeDesired.Height;
      LayoutRoot.Measure(sizeDesired);
      return sizeDesired;
    }


    #region color

		private static void ColorValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ColorListItem clitem = d as ColorListItem;
			if (clitem != null)
			{
				clitem.ColorValueChanged();
			}
		}

		private void ColorValueChanged()
		{
			UpdateColors();
		}

		#endregion
	}
}
