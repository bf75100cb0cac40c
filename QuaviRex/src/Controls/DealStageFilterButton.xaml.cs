/*
 * A WPF user control that shows up to three deal stage names, taken from a list of stage ID
 * strings, together with a record count, and re-raises its inner button's click as its own Click
 * event. StageList and RecordCount are dependency properties whose change callbacks raise
 * PropertyChanged. Because the control is its own DataContext, that makes the XAML re-read the
 * derived texts and column widths. Each stage ID is parsed and resolved against an option list
 * that is loaded once and then cached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using QuaviRex.Database;
using QuaviRex.Options;
using QuaviRex.Pages.DealPages;

namespace QuaviRex.Controls
{
	/// <summary>
	/// Interaction logic for DealStageFilterButton.xaml
	/// </summary>
	public partial class DealStageFilterButton : UserControl, INotifyPropertyChanged
	{
		// PropertyChanged Event Handler
		public event PropertyChangedEventHandler PropertyChanged;

		// Protected method that makes the PropertyChanged event easier to invoke
		protected void OnPropertyChanged(string sProperty)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
			}
		}

		public List<string> StageList
		{
			get
			{
				// StageListProperty registers no default value, so this is null until a list is
				// assigned.
				if (this.GetValue(StageListProperty) == null)
				{
					return null;
				}
				else
				{
					return (List<string>)this.GetValue(StageListProperty);
				}
			}
			set
			{
				this.SetValue(StageListProperty, value);
			}
		}

		private int FilterCount
		{
			get
			{
				// A null list counts as zero stages, so the width getters never need their own
				// null checks.
				if ((StageList == null))
				{
					return 0;
				}

				return StageList.Count;
			}
		}

		public GridLength ColumnWidth2
		{
			get
			{
				// With fewer than two stages the second column sizes to its content instead of
				// taking a star share of the width.
				if (FilterCount < 2)
				{
					return new GridLength(1, GridUnitType.Auto);
				}
				else
				{
					return new GridLength(1, GridUnitType.Star);
				}
			}
		}

		public GridLength ColumnWidth3
		{
			get
			{
				if (FilterCount < 3)
				{
					return new GridLength(1, GridUnitType.Auto);
				}
				else
				{
					return new GridLength(1, GridUnitType.Star);
				}
			}
		}

		public string StageText1
		{
			get
			{
				string sValue = null;

				if (StageList != null)
				{
					if (StageList.Count >= 1)
					{
						long lID = 0;

						// If the ID does not parse, sValue stays null; an ID that parses but
						// matches no option gives an empty name.
						if (long.TryParse(StageList[0], out lID))
						{
                            DealStageStatusOption Option = GetDealStageStatus(lID);
							if (Option != null)
							{
								sValue = Option.Name;
							}
							else
							{
								sValue = "";
							}
						}
					}
				}

				// The record suffix is appended even when no stage name was found, and
				// concatenating onto null yields just the suffix. For example, a null list with
				// RecordCount 0 falls to the default case and returns " - " plus the RecordsX
				// text.
				switch (RecordCount)
				{
					case 1:
						sValue += (" - " + App.GetString("Records1", RecordCount.ToString()));
						break;

					case 2:
						sValue += (" - " + App.GetString("Records2", RecordCount.ToString()));
						break;

					case 3:
						sValue += (" - " + App.GetString("Records3", RecordCount.ToString()));
						break;

					default:
						sValue += (" - " + App.GetString("RecordsX", RecordCount.ToString()));
						break;
				}

				return sValue;
			}
		}

		public string StageText2
		{
			get
			{
				string sValue = null;

				if (StageList != null)
				{
					if (StageList.Count >= 2)
					{
						long lID = 0;

						if (long.TryParse(StageList[1], out lID))
						{
                            DealStageStatusOption Option = GetDealStageStatus(lID);
							if (Option != null)
							{
								sValue = Option.Name;
							}
							else
							{
								sValue = "";
							}
						}
					}
				}

				// Unlike StageText1, no record count is appended here.
				return sValue;
			}
		}

		public string StageText3
		{
			get
			{
				string sValue = null;

				if (StageList != null)
				{
					if (StageList.Count >= 3)
					{
						long lID = 0;

						if (long.TryParse(StageList[2], out lID))
						{
                            DealStageStatusOption Option = GetDealStageStatus(lID);
							if (Option != null)
							{
								sValue = Option.Name;
							}
							else
							{
								sValue = "";
							}
						}

						// With four or more stages the third name is replaced by a summary. For
						// example, five stages pass "3" to XOthers, standing for stages three to
						// five.
						if (StageList.Count >= 4)
						{
							sValue = App.GetString("XOthers", (StageList.Count - 2).ToString());
						}
					}
				}

				return sValue;
			}
		}

		public int RecordCount
		{
			get { return (int)GetValue(RecordCountProperty); }
			set { SetValue(RecordCountProperty, value); }
		}

		public static readonly DependencyProperty StageListProperty =
			DependencyProperty.Register("StageList", typeof(List<string>), typeof(DealStageFilterButton),
			new FrameworkPropertyMetadata(new PropertyChangedCallback(OnStageListChanged)));

		public static readonly DependencyProperty RecordCountProperty =
		   DependencyProperty.Register("RecordCount", typeof(int), typeof(DealStageFilterButton),
		   new FrameworkPropertyMetadata((int)0, new PropertyChangedCallback(RecordCountChanged)));

		private static void OnStageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DealStageFilterButton pDealStageFilterButton = d as DealStageFilterButton;
			if (pDealStageFilterButton != null)
			{
				pDealStageFilterButton.OnStageListChanged();
			}
		}

		private void OnStageListChanged()
		{
			// A null property name tells WPF bindings that every property changed, so all three
			// texts and both widths refresh together.
			OnPropertyChanged(null);
		}

		private List<DealStageStatusOption> _StageOptions = null;
		public List<DealStageStatusOption> StageOptions
		{
			get
			{
				if (_StageOptions == null)
				{
					// Options are fetched on the first lookup and reused afterwards, so later
					// changes to the option source are not picked up by this instance.
					_StageOptions = DealStageStatusOption.GetOptions();
				}

				return _StageOptions;
			}
		}

		public DealStageFilterButton()
		{
			InitializeComponent();
			// Setting the DataContext to the control itself lets the XAML bind directly to
			// StageText1, ColumnWidth2 and the other properties.
			this.DataContext = this;
		}

		private void ButtonStages_Click(object sender, RoutedEventArgs e)
		{
			if (Click != null)
			{
				// The event is raised with this control as sender, but with the inner button's
				// original event args.
				Click(this, e);
			}
		}

		public event RoutedEventHandler Click;

		private static void RecordCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DealStageFilterButton pDealStageFilterButton = d as DealStageFilterButton;
			if (pDealStageFilterButton != null)
			{
				pDealStageFilterButton.RecordCountChanged();
			}
		}

		private void RecordCountChanged()
		{
			// Only StageText1 includes the record count, so it is the only property that needs
			// refreshing.
			OnPropertyChanged("StageText1");
		}

        private DealStageStatusOption GetDealStageStatus(long lID)
        {
            DealStageStatusOption Found = null;

            // The three special stage IDs are matched on an option's Value2 status, and every
            // other ID is matched on Value. The loop stops at the first match and returns null if
            // nothing matches.
            foreach (DealStageStatusOption Option in StageOptions)
            {
                if (lID == DealStageListPage.STAGE_ID_INACTIVE)
                {
                    if (Option.Value2 == (long)Deals.Status.Inactive)
                    {
                        Found = Option;
                    }
                }
                else if (lID == DealStageListPage.STAGE_ID_CLOSED_WON)
                {
                    if (Option.Value2 == (long)Deals.Status.ClosedWon)
                    {
                        Found = Option;
                    }
                }
                else if (lID == DealStageListPage.STAGE_ID_CLOSED_LOST)
                {
                    if (Option.Value2 == (long)Deals.Status.ClosedLost)
                    {
                        Found = Option;
                    }
                }
                else if (lID == Option.Value)
                {
                    Found = Option;
                }

                if (Found != null)
                {
                    break;
                }
            }

            return Found;
        }
    }
}
