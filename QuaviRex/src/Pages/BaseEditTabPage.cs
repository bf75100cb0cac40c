/*
 * Base for pages shown as tabs inside an edit page; it borrows that page's DataContext, forwards
 * field reads and writes to it, and rescales zoom fonts. Setting ParentEditPage copies the
 * DataContext and then calls OnDataContextLoaded, which by default calls OnRecordLoaded for
 * subclasses. On Loaded the page subscribes to its window's PropertyChanged so the three zoom
 * notifications re-run UpdateTransformLayout, and on Unloaded it drops that subscription. While no
 * ParentEditPage is set, the Get helpers return the given default and the Set helpers do nothing.
 */
using QuaviRex.Controls;
using QuaviRex.Prefs;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages {
	public abstract class BaseEditTabPage : Page, INotifyPropertyChanged {
		/// <summary>
		/// Owning edit page; every Get/Set field helper below delegates to it.
		/// </summary>
		private BaseEditPage _ParentEditPage;
		/// <summary>
		/// The exact window object subscribed to, kept so that same object is unsubscribed later
		/// even if Window.GetWindow now returns null or a different window.
		/// </summary>
		private INotifyPropertyChanged _SubscribedWindow;

		protected abstract Uri SelfUri { get; }

		protected Window ParentWindow { get { return Window.GetWindow(this); } }
		public Prefs.Prefs Prefs { get { return App.Prefs; } }
		public event PropertyChangedEventHandler PropertyChanged;
		public BaseEditPage ParentEditPage {
			get {
				return _ParentEditPage;
			}
			// Value must not be null, since its DataContext is read at once; the DataContext is
			// copied before OnDataContextLoaded so overrides already see the record.
			set {
				_ParentEditPage = value;
				this.DataContext = _ParentEditPage.DataContext;
				OnDataContextLoaded();
			}
		}

		public string DateAndTimeText {
			get {
				// Uses the same preference that decides whether DateTimeStampText includes a time,
				// so the label always matches the stamp.
				return Prefs.General.IncludeTimeForDateTimeStamp ? App.GetString("DateAndTime") : App.GetString("Date");
			}
		}

		protected string DateTimeStampText {
			get {
				return BasePage.GetDateTimeStampText(Prefs.General.IncludeTimeForDateTimeStamp);
			}
		}

		public BaseEditTabPage() {
			this.Loaded += BaseEditTabPage_Loaded;
			this.Unloaded += BaseEditTabPage_Unloaded;
		}

		private void BaseEditTabPage_Loaded(object sender, RoutedEventArgs e) {
			OnLoaded();
		}

		/// <summary>
		/// Removing the handler stops the window's event from keeping this page reachable after it
		/// leaves the visual tree.
		/// </summary>
		private void BaseEditTabPage_Unloaded(object sender, RoutedEventArgs e) {
			if (_SubscribedWindow != null) {
				_SubscribedWindow.PropertyChanged -= ParentWindow_PropertyChanged;
				_SubscribedWindow = null;
			}
		}

		/// <summary>
		/// All three zoom notifications are handled the same way because UpdateTransformLayout
		/// reads the current scale from prefs instead of applying a step; other property names are
		/// ignored.
		/// </summary>
		private void ParentWindow_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName.Equals("Zoom-Increase")) {
				UpdateTransformLayout();
			}
			else if (e.PropertyName.Equals("Zoom-Decrease")) {
				UpdateTransformLayout();
			}
			else if (e.PropertyName.Equals("Zoom-Reset")) {
				UpdateTransformLayout();
			}
		}

		protected virtual void OnDataContextLoaded()
		{
			OnRecordLoaded();   
		}

		/// <summary>
		/// Subscribes each time Loaded fires; the handler is removed again when the page unloads.
		/// </summary>
		protected virtual void OnLoaded() {
			// Loaded can fire again for the same page, so any earlier subscription is removed
			// first and only one handler stays attached.
			if (ParentWindow is INotifyPropertyChanged) {
				if (_SubscribedWindow != null) {
					_SubscribedWindow.PropertyChanged -= ParentWindow_PropertyChanged;
				}
				_SubscribedWindow = (INotifyPropertyChanged)ParentWindow;
				_SubscribedWindow.PropertyChanged += ParentWindow_PropertyChanged;
			}
			// Runs even when the window raises no notifications, so the initial scale is always
			// applied on load.
			UpdateTransformLayout();
		}

		protected virtual void OnRecordLoaded() {
		}

		protected string GetFieldString(string sColumn, string sDefaultIfNotSet = null) {
			return ParentEditPage == null ? sDefaultIfNotSet : ParentEditPage.GetFieldString(sColumn, sDefaultIfNotSet);
		}

		protected string GetFieldString(int iColumnIndex, string sDefaultIfNotSet = null) {
			return ParentEditPage == null ? sDefaultIfNotSet : ParentEditPage.GetFieldString(iColumnIndex, sDefaultIfNotSet);
		}

		protected long GetFieldLong(string sColumn, long lDefaultIfNotSet = 0) {
			return ParentEditPage == null ? lDefaultIfNotSet : ParentEditPage.GetFieldLong(sColumn, lDefaultIfNotSet);
		}

		protected long GetFieldLong(int iColumnIndex, long lDefaultIfNotSet = 0) {
			return ParentEditPage == null ? lDefaultIfNotSet : ParentEditPage.GetFieldLong(iColumnIndex, lDefaultIfNotSet);
		}

		protected void SetFieldString(int iColumnIndex, string sValue) {
			if (ParentEditPage != null)
				ParentEditPage.SetFieldString(iColumnIndex, sValue);
		}

		protected void SetFieldString(string sColumn, string sValue) {
			if (ParentEditPage != null)
				ParentEditPage.SetFieldString(sColumn, sValue);
		}

		protected void SetFieldLong(int iColumnIndex, long lValue) {
			if (ParentEditPage != null)
				ParentEditPage.SetFieldLong(iColumnIndex, lValue);
		}

		protected void SetFieldLong(string sColumn, long lValue) {
			if (ParentEditPage != null)
				ParentEditPage.SetFieldLong(sColumn, lValue);
		}

		/// <summary>
		/// Only in FontSize zoom mode: each listed font resource is read from the application
		/// resources and the scaled value is stored in this page's own Resources, overriding it for
		/// this page's subtree. Starting from the application value each time keeps repeated zooms
		/// from compounding; for example zoom 125 and an app size of 12.0 give 125 * 12.0 / 100 =
		/// 15.0. ParentEditPage must be set, since its zoom pref name is read.
		/// </summary>
		protected void UpdateTransformLayout() {
			if (Prefs.App.ZoomMode == AppPrefs.ZoomModeOption.FontSize) {
				long lZoom = Prefs.App.GetZoomScale(ParentEditPage.GetZoomPrefName());
				foreach (string sResource in BasePage.ZoomFontNames) {
					Double dFontSize = (Double)App.CurrentApp.FindResource(sResource);
					this.Resources[sResource] = (lZoom * dFontSize) / 100.0;
				}
			}
		}

		/// <summary>
		/// Lets derived pages notify bindings about their own properties.
		/// </summary>
		public void OnPropertyChanged(string sPropertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
			}
		}
	}
}
