/*
 * Shows sync state for one navigation bar option. Setting Syncing starts or stops an animation
 * that steps the option's ImageSource through a supplied list of bitmaps, and stopping it restores
 * the original image. Changes to Syncing, SyncProgressText and SyncError also raise change notices
 * for the derived SyncProgressTooltip and ShowSyncNow. A one-shot thread-pool timer drives the
 * animation. Its callback hands the frame change to the application dispatcher, which advances one
 * frame and re-arms the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using QuaviRex.Objects;

namespace QuaviRex.Controls
{
    public class SyncProgressNavigationBarOption : NavigationBarOption
    {
        private bool _Syncing = false;
        public bool Syncing
        {
            get
            {
                return _Syncing;
            }
            set
            {
                // The field is set before StartSpinning because the timer callback stops the
                // animation unless Syncing reads true.
                _Syncing = value;
                OnPropertyChanged("Syncing");
                if (value)
                {
                    StartSpinning();
                }
                else
                {
                    StopSpinning();
                    // Clearing the text here also raises its own notices for the tooltip and
                    // ShowSyncNow.
                    SyncProgressText = null;
                }

                OnPropertyChanged("SyncProgressTooltip");
                OnPropertyChanged("ShowSyncNow");
            }
        }

        private string _SyncProgressText = null;
        public string SyncProgressText
        {
            get
            {
                return _SyncProgressText;
            }
            set
            {
                _SyncProgressText = value;
                OnPropertyChanged("SyncProgressText");
                OnPropertyChanged("SyncProgressTooltip");
                OnPropertyChanged("ShowSyncNow");
            }
        }

        /// <summary>
        /// While syncing, this is the progress text, which may be null; otherwise it is the
        /// option's Name.
        /// </summary>
        public string SyncProgressTooltip
        {
            get
            {
                if (Syncing)
                {
                    return SyncProgressText;
                }
                else
                {
                    return Name;
                }
            }
        }

        private int _SyncProgressPercent = 0;
        public int SyncProgressPercent
        {
            get
            {
                return _SyncProgressPercent;
            }
            set
            {
                _SyncProgressPercent = value;
                OnPropertyChanged("SyncProgressPercent");
            }
        }


        private string _SyncError = null;
        public string SyncError
        {
            get
            {
                return _SyncError;
            }
            set
            {
                _SyncError = value;
                OnPropertyChanged("SyncError");
                OnPropertyChanged("ShowSyncNow");
            }
        }

        /// <summary>
        /// True only when not syncing and SyncError is null, empty or whitespace.
        /// </summary>
        public bool ShowSyncNow
        {
            get
            {
                if (Syncing) return false;

                if (!string.IsNullOrWhiteSpace(SyncError)) return false;

                return true;
            }
        }

        private ImageSource BaseImageSource = null;
        private List<BitmapImage> ListSyncSpin = null;

        private Timer SpinTimer = null;

        /// <summary>
        /// With no frame list, StartSpinning and NextSpin return at once, so this option never
        /// animates.
        /// </summary>
        public SyncProgressNavigationBarOption(long lID, string sName, System.Windows.Media.ImageSource imageSource, Uri navigationUri) : this(lID, sName, imageSource, navigationUri, null, null)
        {

        }


        /// <summary>
        /// The image is passed twice to the base constructor and kept here so that StopSpinning can
        /// restore it.
        /// </summary>
        public SyncProgressNavigationBarOption(long lID, string sName, System.Windows.Media.ImageSource imageSource, Uri navigationUri, object navigationData, List<BitmapImage> listSyncSpin) : base(lID, sName, imageSource, imageSource, navigationUri, navigationData)
        {
            IsSyncOption = true;
            BaseImageSource = imageSource;
            ListSyncSpin = listSyncSpin;
        }

        /// <summary>
        /// Any pending timer is disposed first so only one callback chain runs; the timer fires
        /// once after 250 ms.
        /// </summary>
        public void StartSpinning()
        {
            if (ListSyncSpin == null || ListSyncSpin.Count == 0)
            {
                return;
            }
            if (SpinTimer != null)
            {
                SpinTimer.Dispose();
            }
            SpinTimer = new Timer(SpinTimerCallback, null, 250, Timeout.Infinite);
        }

        /// <summary>
        /// Resetting OnSpin to -1 makes the next animation start at the first frame.
        /// </summary>
        public void StopSpinning()
        {
            OnSpin = -1;
            ImageSource = BaseImageSource;
            if (SpinTimer != null)
            {
                SpinTimer.Dispose();
                SpinTimer = null;
            }
        }

        public void NextSpin()
        {
            if (ListSyncSpin == null || ListSyncSpin.Count == 0)
            {
                return;
            }
            // With three frames, -1 becomes 0, then 1 and 2, and the step after 2 wraps back to 0.
            OnSpin++;
            if (OnSpin < 0) OnSpin = 0;
            
            if (OnSpin >= ListSyncSpin.Count) OnSpin = 0;

            ImageSource = ListSyncSpin[OnSpin];
        }

        /// <summary>
        /// Index of the frame now shown, or -1 when the base image is shown.
        /// </summary>
        private int OnSpin = -1;

        /// <summary>
        /// Runs on a thread-pool thread, so ImageSource is changed only inside the queued
        /// dispatcher action.
        /// </summary>
        private void SpinTimerCallback(object state)
        {
            if (!Syncing) 
            {
                return;
            }
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
            new Action(() => {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Syncing is checked again because it can be cleared before the queued action runs;
            // when it is false, the timer is not re-armed and the chain ends.
            if (Syncing)
            {

                NextSpin();
                if (SpinTimer != null)
                {
                    SpinTimer.Dispose();
                }
                SpinTimer = new Timer(SpinTimerCallback, null, 250, Timeout.Infinite);
            } }));
        }



    }
}
