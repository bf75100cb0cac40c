using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.ReportPages;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Prints reports. A calendar view is printed by loading its page in report mode in a hidden
    /// window the size of the printable area and printing it once the page reports ready. A
    /// report file is a XAML document (a FlowDocument, or any element) loaded at print time with
    /// the records as its DataContext; its resources DetailsVisibility, NoteVisibility and
    /// ReturnAddress are set from the options. Envelope reports print one page per record with
    /// the record row as DataContext.
    /// </summary>
    public static class ReportHelper
    {
        private const string TAG = "ReportHelper";

        /// <summary>
        /// Longest wait for a view page to report ready before it is printed as it stands.
        /// </summary>
        private static readonly TimeSpan ReportReadyTimeout = TimeSpan.FromSeconds(15);

        public enum ReportOption
        {
            None,
            File,
            GridView,
            EventDayView,
            EventWeekView,
            EventWeekGridView,
            EventMonthView,
            EventMultiUserDayView
        }

        public class ReportParameters
        {
            /// <summary>
            /// What Misc1 holds, for the report file's converters.
            /// </summary>
            public enum MiscAction
            {
                None,
                /// <summary>Misc1 is a Dictionary&lt;long, DataTable&gt; for UserInfoIDToRecordsConverter.</summary>
                UserInfoIDToRecords
            }

            public Window Owner;
            public ReportOption Option = ReportOption.File;
            public BaseTable.RecordType RecordType;
            public BaseTable.RecordType TargetRecordType;
            public string ReportFile;
            public DataTable Records;
            public long Scale = 100;
            public DateTime StartTime = DateTime.MinValue;
            public DateTime EndTime = DateTime.MaxValue;
            public bool ShowDetails = true;
            public bool ShowNotes = true;
            public bool IsEnvelope;
            public string ReturnAddress;
            public PageMediaSizeName EnvelopeSize = PageMediaSizeName.ISOC6Envelope;
            public object Misc1;
            public MiscAction Misc1Action = MiscAction.None;
            /// <summary>Title of a grid report.</summary>
            public string ReportName;
            /// <summary>A grid report's fields, the ones its page shows and that page.</summary>
            public List<BaseDataGridPage.FieldInfo> GridFields;
            public string GridSelectedFields;
            public BaseDataGridPage GridSource;

            public ReportParameters()
            {
            }

            /// <summary>
            /// Takes every choice made in the report options dialog.
            /// </summary>
            public ReportParameters(DialogReportOptions.DialogReportOptionsResult result, Window owner, BaseTable.RecordType recordType)
            {
                Owner = owner;
                RecordType = recordType;
                if (result != null)
                {
                    Option = result.Option;
                    TargetRecordType = result.TargetRecordType;
                    ReportFile = result.ReportFile;
                    Scale = result.ScaleValue;
                    StartTime = result.StartDate;
                    EndTime = result.EndDate;
                    ShowDetails = result.ShowDetails;
                    ShowNotes = result.ShowNotes;
                    IsEnvelope = result.IsEnvelope;
                    ReturnAddress = result.ReturnAddress;
                    EnvelopeSize = result.EnvelopeSize;
                }
            }
        }

        /// <summary>
        /// Asks for the printer, then prints the report.
        /// </summary>
        public static void Show(ReportParameters parameters)
        {
            if (parameters == null)
                return;
            Log.d(TAG, "Show(" + parameters.Option.ToString() + ", " + parameters.ReportFile + ")");
            try
            {
                switch (parameters.Option)
                {
                    case ReportOption.EventDayView:
                    case ReportOption.EventWeekView:
                    case ReportOption.EventWeekGridView:
                    case ReportOption.EventMonthView:
                    case ReportOption.EventMultiUserDayView:
                        PrintView(parameters);
                        break;
                    case ReportOption.File:
                        PrintFile(parameters);
                        break;
                    case ReportOption.GridView:
                        PrintGrid(parameters);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "Show()", e);
                DialogPrompt.Show(App.GetString("ReportFailed"), DialogPrompt.PromptType.OK);
            }
        }

        private static PrintDialog AskForPrinter(ReportParameters parameters)
        {
            PrintDialog dialog = new PrintDialog();
            if (parameters.IsEnvelope)
                dialog.PrintTicket.PageMediaSize = new PageMediaSize(parameters.EnvelopeSize);
            return dialog.ShowDialog() == true ? dialog : null;
        }

        private static string Title(ReportParameters parameters)
        {
            if (!string.IsNullOrEmpty(parameters.ReportFile) && File.Exists(parameters.ReportFile))
                return Path.GetFileNameWithoutExtension(parameters.ReportFile);
            return parameters.Option.ToString();
        }

        #region Views

        private static Uri ViewUri(ReportOption option)
        {
            switch (option)
            {
                case ReportOption.EventDayView:
                    return EventDayWeekPage.NAVIGATE_URI_DAY;
                case ReportOption.EventWeekView:
                    return EventDayWeekPage.NAVIGATE_URI_WEEK;
                case ReportOption.EventWeekGridView:
                    return EventWeekGridPage.NAVIGATE_URI;
                case ReportOption.EventMonthView:
                    return EventMonthPage.NAVIGATE_URI;
                case ReportOption.EventMultiUserDayView:
                    return EventMultiUserDayPage.NAVIGATE_URI;
            }
            return null;
        }

        private static void PrintView(ReportParameters parameters)
        {
            PrintDialog printDialog = AskForPrinter(parameters);
            if (printDialog == null)
                return;

            PageParameters pageParameters = new PageParameters();
            pageParameters[BasePage.PARAMETER_IS_REPORT] = true;
            pageParameters[BasePage.PARAMETER_REPORT_SCALE] = parameters.Scale;
            pageParameters[BasePage.PARAMETER_SHOW_TOP_BAR] = false;
            if (parameters.StartTime != DateTime.MinValue)
                pageParameters[BasePage.PARAMETER_DATE] = BaseTable.ToDateTime(parameters.StartTime, true);

            double dWidth = printDialog.PrintableAreaWidth;
            double dHeight = printDialog.PrintableAreaHeight;

            Frame frame = new Frame() { NavigationUIVisibility = NavigationUIVisibility.Hidden, Width = dWidth, Height = dHeight };
            Window host = new Window()
            {
                Content = frame,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false,
                Left = -dWidth - 10000,
                Top = -dHeight - 10000,
                Width = dWidth,
                Height = dHeight,
            };

            bool bPrinted = false;
            DispatcherTimer timeout = new DispatcherTimer() { Interval = ReportReadyTimeout };
            Action print = () =>
            {
                if (bPrinted)
                    return;
                bPrinted = true;
                timeout.Stop();
                try
                {
                    frame.UpdateLayout();
                    printDialog.PrintVisual(frame, Title(parameters));
                }
                catch (Exception e)
                {
                    Log.e(TAG, "PrintView()", e);
                }
                host.Close();
            };
            EventHandler onReady = (sender, e) => host.Dispatcher.BeginInvoke(print, DispatcherPriority.ApplicationIdle);
            timeout.Tick += (sender, e) =>
            {
                Log.d(TAG, "PrintView() no ready signal, printing as it stands");
                print();
            };

            frame.Navigated += (sender, e) =>
            {
                BasePage page = frame.Content as BasePage;
                if (page != null)
                {
                    page.OnReportReady += onReady;
                    page.Parameters = e.ExtraData as PageParameters;
                }
            };

            host.Show();
            frame.Navigate(ViewUri(parameters.Option), pageParameters);
            timeout.Start();
        }

        #endregion

        #region Files

        private static object LoadReport(ReportParameters parameters, object dataContext)
        {
            object root;
            using (FileStream stream = new FileStream(parameters.ReportFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                root = XamlReader.Load(stream);
            }

            ResourceDictionary resources = (root as FrameworkElement)?.Resources ?? (root as FrameworkContentElement)?.Resources;
            if (resources != null)
            {
                resources["DetailsVisibility"] = parameters.ShowDetails ? Visibility.Visible : Visibility.Collapsed;
                resources["NoteVisibility"] = parameters.ShowNotes ? Visibility.Visible : Visibility.Collapsed;
                resources["ReturnAddress"] = parameters.ReturnAddress ?? "";
                if (parameters.Misc1Action == ReportParameters.MiscAction.UserInfoIDToRecords)
                {
                    foreach (object value in resources.Values)
                    {
                        UserInfoIDToRecordsConverter converter = value as UserInfoIDToRecordsConverter;
                        if (converter != null)
                            converter.IDToRecords = parameters.Misc1 as Dictionary<long, DataTable>;
                    }
                }
            }

            if (root is FrameworkElement)
                ((FrameworkElement)root).DataContext = dataContext;
            else if (root is FrameworkContentElement)
                ((FrameworkContentElement)root).DataContext = dataContext;
            return root;
        }

        /// <summary>
        /// Lays an element out at the page width (scaled by the report scale) on a fixed page.
        /// </summary>
        private static FixedPage ToFixedPage(UIElement element, Size pageSize, long lScale)
        {
            FixedPage page = new FixedPage() { Width = pageSize.Width, Height = pageSize.Height };
            double dScale = lScale > 0 ? lScale / 100.0 : 1.0;
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                frameworkElement.LayoutTransform = new ScaleTransform(dScale, dScale);
                frameworkElement.Width = pageSize.Width / dScale;
            }
            page.Children.Add(element);
            page.Measure(pageSize);
            page.Arrange(new Rect(pageSize));
            page.UpdateLayout();
            return page;
        }

        private static void PrintFile(ReportParameters parameters)
        {
            if (string.IsNullOrEmpty(parameters.ReportFile) || !File.Exists(parameters.ReportFile))
            {
                Log.e(TAG, "PrintFile() missing report file " + parameters.ReportFile);
                return;
            }

            PrintDialog printDialog = AskForPrinter(parameters);
            if (printDialog == null)
                return;
            Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            DataView records = parameters.Records != null ? parameters.Records.DefaultView : null;

            if (parameters.IsEnvelope)
            {
                FixedDocument envelopes = new FixedDocument();
                envelopes.DocumentPaginator.PageSize = pageSize;
                if (records != null)
                {
                    foreach (DataRowView row in records)
                    {
                        UIElement element = LoadReport(parameters, row) as UIElement;
                        if (element == null)
                            continue;
                        PageContent content = new PageContent();
                        ((IAddChild)content).AddChild(ToFixedPage(element, pageSize, parameters.Scale));
                        envelopes.Pages.Add(content);
                    }
                }
                printDialog.PrintDocument(envelopes.DocumentPaginator, Title(parameters));
                return;
            }

            object report = LoadReport(parameters, records);
            FlowDocument flowDocument = report as FlowDocument;
            if (flowDocument != null)
            {
                flowDocument.PageWidth = pageSize.Width;
                flowDocument.PageHeight = pageSize.Height;
                flowDocument.ColumnWidth = pageSize.Width;
                printDialog.PrintDocument(((IDocumentPaginatorSource)flowDocument).DocumentPaginator, Title(parameters));
            }
            else if (report is UIElement)
            {
                FixedDocument document = new FixedDocument();
                document.DocumentPaginator.PageSize = pageSize;
                PageContent content = new PageContent();
                ((IAddChild)content).AddChild(ToFixedPage((UIElement)report, pageSize, parameters.Scale));
                document.Pages.Add(content);
                printDialog.PrintDocument(document.DocumentPaginator, Title(parameters));
            }
            else
            {
                Log.e(TAG, "PrintFile() unsupported report root " + (report != null ? report.GetType().Name : "null"));
            }
        }

        /// <summary>
        /// The records on a ReportGridPage the size of the printable area, hidden in a window of
        /// its own: UpdatePosition fills each page with the rows that fit, and every page is
        /// written to one print job.
        /// </summary>
        private static void PrintGrid(ReportParameters parameters)
        {
            if (parameters.Records == null || parameters.GridFields == null)
                return;
            PrintDialog printDialog = AskForPrinter(parameters);
            if (printDialog == null)
                return;

            double dScale = parameters.Scale > 0 ? parameters.Scale / 100.0 : 1.0;
            ReportGridPage page = new ReportGridPage(dScale)
            {
                ReportTitle = parameters.ReportName ?? Title(parameters),
                Width = printDialog.PrintableAreaWidth / dScale,
                Height = printDialog.PrintableAreaHeight / dScale,
            };
            page.SetupReport(parameters.GridFields, parameters.Records, parameters.GridSelectedFields, parameters.GridSource);
            Window host = new Window()
            {
                Content = page,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Left = -printDialog.PrintableAreaWidth - 10000,
                Top = -printDialog.PrintableAreaHeight - 10000,
            };
            page.Loaded += (sender, e) => host.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Loading set the page's zoom; the report prints at its own scale.
                    page.TransformLayout = new ScaleTransform(dScale, dScale);
                    // The first pass finds where each page starts; the second prints them, now
                    // that the page count is known.
                    List<ReportGridPage.ReportGridPositionInfo> listStarts = new List<ReportGridPage.ReportGridPositionInfo>();
                    ReportGridPage.ReportGridPositionInfo position = new ReportGridPage.ReportGridPositionInfo();
                    do
                    {
                        listStarts.Add(position);
                        position = page.UpdatePosition(position);
                    }
                    while (position.More);
                    page.PageCount = listStarts.Count;

                    System.Windows.Xps.XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(printDialog.PrintQueue);
                    System.Windows.Documents.Serialization.SerializerWriterCollator collator = writer.CreateVisualsCollator(printDialog.PrintTicket, printDialog.PrintTicket);
                    collator.BeginBatchWrite();
                    for (int i = 0; i < listStarts.Count; i++)
                    {
                        page.PageCurrent = i + 1;
                        page.UpdatePosition(listStarts[i]);
                        page.UpdateLayout();
                        collator.Write(page);
                    }
                    collator.EndBatchWrite();
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "PrintGrid()", ex);
                }
                host.Close();
            }), DispatcherPriority.ApplicationIdle);
            host.Show();
        }

        #endregion
    }
}
