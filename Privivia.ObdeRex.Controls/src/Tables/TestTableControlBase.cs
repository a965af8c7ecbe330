/*
 * A WPF user control base that shows one test's results in a DataTable-backed grid and keeps it in
 * step with Caliburn.Micro event aggregator messages. Initialize subscribes to the aggregator,
 * swaps a cloned test for the stored one, copies the condition and comment, and hooks the test's
 * results-changed event. RebuildTable clears the shared ResultsTable and calls the overridable
 * Initialize(sender, args), which derived controls override to refill it. AddCommonColumns and
 * FillCommonColumns must agree on column order, because the filler writes by index. Image and
 * context-menu clicks either raise TestTableAvailable for raw data or publish an edit message, and
 * Dispose undoes the subscriptions.
 */
namespace Privivia.ObdeRex.Controls.Tables
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using Privivia.ObdeRex.Domain;
    using JetBrains.Annotations;
    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
    using Privivia.ObdeRex.Domain.Entities.Messages;
    using Privivia.ObdeRex.Domain.Interfaces.Messages;
    using Privivia.ObdeRex.Domain.Entities.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.Repository;
    using Privivia.ObdeRex.Domain.Interfaces.TestResults;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;
    using Privivia.ObdeRex.Domain.Services.Tools;
    using Telerik.Windows.Controls;

    public class TestTableControlBase : UserControl, INotifyPropertyChanged, IDisposable,
                                        IHandle<MessForTestTableControl>, IHandle<GenericMessage>
    {
        #region Fields

        /// <summary>
        /// Assigned in Initialize and cleared in Dispose, so ButtonClicked, MenuItemClicked and
        /// EditSequentialTest need Initialize to have run first.
        /// </summary>
        protected IEventAggregator EventAggregator;

        /// <summary>
        /// Once true, OnLoadingRow returns at once for every row; RebuildTable sets it back to
        /// false.
        /// </summary>
        protected bool AllContextMenuAdded;

        private bool _rawDataEnabled;

        /// <summary>
        /// Shared with derived controls; RebuildTable empties both its rows and its columns before
        /// re-initializing.
        /// </summary>
        protected DataTable ResultsTable;

        protected bool _distanceInM;

        /// <summary>
        /// Flag bits for the Win32 mouse_event call; DoMouseClick ORs the left-button pair, 2 | 4 =
        /// 6.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 2;

        private const int MOUSEEVENTF_LEFTUP = 4;

        private const int MOUSEEVENTF_RIGHTDOWN = 8;

        private const int MOUSEEVENTF_RIGHTUP = 16;

        /// <summary>
        /// Field initializers run before the constructor body, so the checker is already resolved
        /// when the constructor reads its features.
        /// </summary>
        private Domain.Interfaces.LicenseManager.ILicenseChecker _licenseChecker =
            IoC.Get<Domain.Interfaces.LicenseManager.ILicenseChecker>();

        protected readonly Dictionary<DataGridRow, DateTime> TouchTime = new Dictionary<DataGridRow, DateTime>();

        #endregion Fields

        #region Constructors and Destructors

        public TestTableControlBase()
        {
            // MenuItemOnInitialized later uses this flag to enable or disable the raw-data context
            // menu item.
            RawDataEnabled = _licenseChecker.Features.HasFlag(AppFeatures.RawData);
        }

        #endregion Constructors and Destructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event TestTableAvailableHandler TestTableAvailable;

        public delegate void TestTableAvailableHandler(TestDataTableEventArgs testDataEventArgs);

        #endregion Events

        #region Public Properties

        public string PersonName { get; internal set; }

        public Gender Gender { get; internal set; }

        public string Age { get; internal set; }

        public string BodyWeight { get; internal set; }

        public string Exercise { get; internal set; }

        public TestConditionCode Condition { get; internal set; }

        public string ConditionString { get; internal set; }

        public string Side { get; internal set; }

        public string Date { get; internal set; }

        public string ExecTime { get; internal set; }

        public string PercentOfBw { get; internal set; }

        public string TotalLoad { get; internal set; }

        public string ExternalLoad { get; internal set; }

        public string Comment { get; internal set; }

        public string Duration { get; internal set; }

        public string NumOfJumps { get; internal set; }

        public RadGridView DataGridTable { get; internal set; }

        public ITestBase Data { get; internal set; }

        /// <summary>
        /// PropertyChanged is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool RawDataEnabled
        {
            get => _rawDataEnabled;
            internal set
            {
                _rawDataEnabled = value; OnPropertyChanged("RawDataEnabled");
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// P/Invoke binding to user32 mouse_event; dwFlags takes the MOUSEEVENTF constants above.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "mouse_event", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern void MouseEvent(uint dwFlags, uint dx, uint dy, uint cButtons, UIntPtr dwExtraInfo);

        /// <summary>
        /// Since dx and dy are 0 and no move or absolute flag is set, this presses and releases the
        /// left button wherever the cursor already is.
        /// </summary>
        public static void DoMouseClick()
        {
            MouseEvent(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Two parameters mean [sender, test], acted on only when the sender is this control; one
        /// parameter means [test], acted on only when its TestId matches Data's. Any other count is
        /// ignored. UpdateTest rebuilds the table, while AutoSelect only refreshes its data. There
        /// is no await, so the whole body runs synchronously.
        /// </summary>
        public async Task HandleAsync(MessForTestTableControl message, CancellationToken cancellationToken)
        {
            if (Data == null)
            {
                return;
            }

            ITestBase messageData = null;

            if (message.Parameters.Length == 2)
            {
                object sender = message.Parameters[0];
                messageData = message.Parameters[1] as ITestBase;
                // This is this.Equals(sender), which compares the sender with this control.
                if (!Equals(sender))
                    return;
            }
            else if (message.Parameters.Length == 1)
            {
                messageData = message.Parameters[0] as ITestBase;
                if (messageData == null)
                    return;
                // Both sides are cast to TestBase, so Data and the message test must be TestBase
                // instances for the id comparison.
                if ((Data as TestBase).TestId != (messageData as TestBase).TestId)
                    return;
            }
            else
            {
                return;
            }

            switch (message.Action)
            {
                case MessageActions.UpdateTest:
                    RebuildTable(messageData);
                    break;

                case MessageActions.AutoSelect:
                    UpdateTableData(messageData);
                    break;
            }
        }

        /// <summary>
        /// ReloadTest messages carry [test] or [test, sender]; a message whose second parameter is
        /// this control is ignored. A test with the same TestId replaces Data before the rebuild, a
        /// missing test rebuilds from the current Data, and a test with another id is ignored.
        /// </summary>
        public async Task HandleAsync(GenericMessage message, CancellationToken cancellationToken)
        {
            if (message.Action == MessageActions.ReloadTest)
            {
                TestBase messageData = null;
                if (message.Parameters != null && message.Parameters.Any())
                {
                    if (message.Parameters.Length == 2 && message.Parameters[1].Equals(this)) return;
                    messageData = message.Parameters[0] as TestBase;
                }

                if (messageData != null && (Data as TestBase).TestId == messageData.TestId)
                {
                    Data = messageData;
                    RebuildTable(messageData);
                }

                else if (messageData == null && Data != null)
                {
                    RebuildTable(Data);
                }
            }
        }

        public virtual void Dispose()
        {
            // Detaching from the aggregator and the test's event stops further handler calls on a
            // disposed control.
            EventAggregator?.Unsubscribe(this);
            if (Data != null)
            {
                // Must run before Data is nulled, or the handler could not be removed.
                Data.TestResultsCanged -= OnTestResultsCanged;
            }

            Data = null;
            EventAggregator = null;
            _licenseChecker = null;
        }

        #endregion Public Methods and Operators

        #region Not-Public Methods

        /// <summary>
        /// Empty here; RebuildTable calls it with a null sender, so a derived override is what
        /// actually rebuilds the table.
        /// </summary>
        protected virtual void Initialize(object sender, RoutedEventArgs args)
        {
        }

        /// <summary>
        /// Requires Data to be set beforehand. The order matters: the clone is replaced first, so
        /// the condition, the comment and the event hook all come from the final instance.
        /// </summary>
        protected void Initialize()
        {
            EventAggregator = IoC.Get<IEventAggregator>();
            EventAggregator.SubscribeOnUIThread(this);

            if (Data.IsClone)
            {
                // A clone is swapped for the test the app data manager holds under the same
                // TestId.
                Data = IoC.Get<IAppDataManager>().GetTest(Data.TestId);
            }

            var test = (TestBase)Data;
            Condition = test.ProtocolStep.Template.Condition.TestConditionId;
            ConditionString = test.ProtocolStep.Template.Condition.Name;
            Comment = test.Comment;

            // Removing before adding keeps exactly one handler attached when Initialize runs again
            // after a rebuild.
            Data.TestResultsCanged -= OnTestResultsCanged;
            Data.TestResultsCanged += OnTestResultsCanged;
        }

        /// <summary>
        /// Dispatches on the clicked image's Name: "RawData" raises TestTableAvailable for the
        /// result in its DataContext, and "EditTest" publishes an EditAll message carrying [result,
        /// this control]. Other senders and names do nothing.
        /// </summary>
        protected void ButtonClicked(object sender, RoutedEventArgs e)
        {
            if (sender == null || !(sender is Image))
            {
                return;
            }

            string tag = (sender as Image).Name;
            object dataContext = (sender as Image).DataContext;

            switch (tag)
            {
                case "RawData":
                    // The cast throws if the image's DataContext is not an ITestResult.
                    OnTestTableAvailable(new TestDataTableEventArgs((ITestResult)dataContext));
                    break;
                case "EditTest":
                    var message = new MessTestEdit(MessageActions.EditAll, new[] { dataContext, this });
                    EventAggregator.PublishOnUIThreadAsync(message);
                    break;
            }
        }

        protected void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Tag must hold the integer value of a TestDataContextMenuTags member as a string;
            // int.Parse throws on anything else.
            var actionTag = (TestDataContextMenuTags)int.Parse((string)menuItem.Tag);
            switch (actionTag)
            {
                case TestDataContextMenuTags.RawData:
                    var checkData = CheckClickedMenuItem(menuItem);
                    if (checkData != null)
                    {
                        // Data is set to Item2, which is non-null only when the row lookup failed
                        // and the whole test was returned.
                        OnTestTableAvailable(new TestDataTableEventArgs(checkData.Item1) { Data = checkData.Item2 });
                    }

                    break;

                case TestDataContextMenuTags.EditTest:
                    var editData = CheckClickedMenuItem(menuItem);
                    if (editData != null)
                    {
                        IMessage message = null;
                        object[] parameters = null;
                        MessageActions action;
                        // Item2 is set only by CheckClickedMenuItem's catch branch. In that case
                        // the whole test is edited sequentially (EditSeq); otherwise the single
                        // result is edited with EditAll.
                        if (editData.Item2 != null)
                        {
                            parameters = new object[] { editData.Item2 };
                            action = MessageActions.EditSeq;
                        }
                        else
                        {
                            parameters = new object[] { editData.Item1 };
                            action = MessageActions.EditAll;
                        }

                        message = new MessTestEdit(action, parameters);
                        EventAggregator.PublishOnUIThreadAsync(message);
                    }

                    break;
            }
        }

        protected virtual void OnTestTableAvailable(TestDataTableEventArgs testdataeventargs) =>
            TestTableAvailable?.Invoke(testdataeventargs);

        public void EditSequentialTest()
        {
            // Data is already typed ITestBase, so the pattern acts only as a null check.
            if (Data is ITestBase testBase)
            {
                var message = new MessTestEdit(MessageActions.EditSeq, new object[] { Data });
                EventAggregator.PublishOnUIThreadAsync(message);
            }
        }

        /// <summary>
        /// Resets the menu flag so reloaded rows get context menus again. Columns are cleared as
        /// well as rows, so a derived Initialize can call AddCommonColumns again without a
        /// DuplicateNameException. The data argument is not read here.
        /// </summary>
        protected virtual void RebuildTable(ITestBase data)
        {
            AllContextMenuAdded = false;

            ResultsTable?.Clear();
            ResultsTable?.Columns.Clear();
            Initialize(null, new RoutedEventArgs());
        }

        protected virtual void UpdateTableData(ITestBase data)
        {
        }

        protected virtual void ReloadTest(ITestBase data)
        {
        }

        /// <summary>
        /// Walks from the menu item to its ContextMenu's PlacementTarget. For a DataGrid it takes
        /// the first selected cell's item, and for a DataGridRow it takes the row's item. Returns
        /// (result, null) when cell 0 holds an ITestResult and null when it does not. Any
        /// exception, including a failed dynamic binding or an empty selection, yields (null,
        /// Data).
        /// </summary>
        protected virtual Tuple<ITestResult, ITestBase> CheckClickedMenuItem(MenuItem menuItem)
        {
            Tuple<ITestResult, ITestBase> result = null;
            if (menuItem != null)
            {
                ContextMenu rowMenu = (ContextMenu)menuItem.Parent;
                if (rowMenu != null)
                {
                    try
                    {
                        dynamic dataGridRow = rowMenu.PlacementTarget;
                        if (dataGridRow != null)
                        {
                            DataRowView dataRowView = null;
                            if (dataGridRow is DataGrid)
                            {
                                // SelectedCells[0] throws when nothing is selected; the catch
                                // below turns that into the whole-test result.
                                dataRowView = (DataRowView)dataGridRow.SelectedCells[0].Item;
                            }

                            if (dataGridRow is DataGridRow)
                            {
                                dataRowView = dataGridRow.Item;
                            }

                            if (dataRowView != null)
                            {
                                // Cell 0 is the Result column that AddCommonColumns creates first
                                // and FillCommonColumns fills.
                                dynamic param = dataRowView.Row.ItemArray[0];
                                dynamic dataSource = param != null && param is ITestResult ? param : null;
                                if (dataSource != null)
                                {
                                    result = new Tuple<ITestResult, ITestBase>(dataSource, null);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = new Tuple<ITestResult, ITestBase>(null, Data);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rows whose first cell is a test result get the RowContextMenu resource. The first row
        /// seen without one sets AllContextMenuAdded, and every later call returns immediately
        /// until RebuildTable resets the flag. Rows with a null DataContext are skipped without
        /// changing the flag.
        /// </summary>
        protected void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (AllContextMenuAdded)
            {
                return;
            }

            if (e.Row.DataContext != null)
            {
                if (((DataRowView)e.Row.DataContext).Row.ItemArray[0] is ITestResult)
                {
                    e.Row.ContextMenu = Resources["RowContextMenu"] as ContextMenu;
                }
                else
                {
                    AllContextMenuAdded = true;
                }
            }
        }

        protected void MenuItemOnInitialized(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Same tag format as in MenuItemClicked; only the raw-data item is touched, and its
            // enabled state follows the license flag.
            int key = int.Parse((string)menuItem.Tag);
            switch (key)
            {
                case (int)TestDataContextMenuTags.RawData:
                    menuItem.IsEnabled = RawDataEnabled;
                    break;
            }
        }

        protected void OnTestResultsCanged(object sender, EventArgs eventArgs)
        {
            // Passes null as the test, so a RebuildTable override has to take the test from Data.
            RebuildTable(null);
        }

        /// <summary>
        /// Adds twelve columns, indexes 0 to 11, in exactly the order FillCommonColumns writes
        /// them; derived tables add their own columns after these.
        /// </summary>
        protected void AddCommonColumns(
            ref global::System.Data.DataTable table)
        {
            table.Columns.Add("Result", typeof(ITestResult));
            table.Columns.Add("PersonName", typeof(string));
            table.Columns.Add("PID", typeof(string));
            table.Columns.Add("FID", typeof(string));
            table.Columns.Add("Gender", typeof(string));
            table.Columns.Add("Age", typeof(string));
            table.Columns.Add("BodyWeight", typeof(string));
            table.Columns.Add("Exercise", typeof(string));
            table.Columns.Add("Condition", typeof(string));

            table.Columns.Add("Side", typeof(string));
            table.Columns.Add("Date", typeof(string));
            table.Columns.Add("ExecTime", typeof(string));
        }

        /// <summary>
        /// Fills columns 0 to 11 and returns 11, the last index written, so callers continue with
        /// ++order. Along the way it also sets the public display properties such as PersonName,
        /// BodyWeight, TotalLoad, Side and Date.
        /// </summary>
        protected int FillCommonColumns(ref global::System.Data.DataRow row,
                                        ITestResult result,
                                        bool dataFromResult = false,
                                        bool incTime = false,
                                        bool timeToS = false,
                                        TestSide side = TestSide.None,
                                        string sidePrefix = "",
                                        bool weightFromResult = false)
        {
            int order = 0;
            var testSettings = Data.ProtocolStep.Template;

            var weight = Data.UsedWeight;

            // The result's own weight is used only when weightFromResult is set and a result is
            // given; otherwise the test's used weight applies.
            if (result != null && weightFromResult) weight = result.UserWeight;

            Age = Data.PersonAge.ToString();

            // Despite the names, minStart is the End of the result with the latest Start and
            // maxStart is the earliest Start. Data.Results must not be empty, or Last and First
            // throw. For example, an earliest start of 1200 and a last end of 5500 give 4300 /
            // 1000 = 4.3, rounded up to 5.
            var minStart = Data.Results.OrderBy(t => t.Start).Last().End;
            var maxStart = Data.Results.OrderBy(t => t.Start).First().Start;
            var execTucks = (minStart - maxStart) / 1000d;
            float execTime = (float)Math.Ceiling(execTucks);

            PersonName = Data.Person.Name;
            Gender = Data.Person.Gender;
            BodyWeight = weight.ToString("F2");
            Exercise = Data.Description;
            ExternalLoad = Data.ExternalLoad.ToString(CultureInfo.InvariantCulture);
            // Example: a weight of 80 with BodyWeightIncluded 50 gives 40, and an external load of
            // 10 makes "50.00".
            TotalLoad = ((weight * Data.ProtocolStep.Template.BodyWeightIncluded / 100f) + Data.ExternalLoad).ToString("F2");
            Side = side == TestSide.None ? Data.TestSide.ToString() : side.ToString();
            Date = Data.Taken.ToShortDateString();
            var timeStr = string.Empty;
            // With a result and incTime set, the time is the result's start offset from the
            // earliest start: start 3500 and earliest 1200 give "2.300" with timeToS, or "2300"
            // without it. Without incTime it is the result's short time. When dataFromResult is
            // set but result is null, the time stays empty.
            if (dataFromResult && result != null)
            {
                if (incTime)
                {
                    timeStr = timeToS ? ((result.Start - (float)maxStart) / 1000f).ToString("F3") : (result.Start - maxStart).ToString();
                }
                else
                {
                    timeStr = result.Taken.ToShortTimeString();
                }
            }
            else
            {
                if (!dataFromResult)
                    timeStr = Data.Taken.ToString("T", CultureInfo.InvariantCulture);
            }

            row[order] = result;

            row[++order] = PersonName;
            row[++order] = Data.Person.Pid;
            row[++order] = Data.Person.Fid;
            row[++order] = Gender;
            row[++order] = Age;
            row[++order] = BodyWeight;
            row[++order] = Exercise;
            row[++order] = ConditionString;

            // With dataFromResult set and no side given, the result's SideUi is used, so result
            // must then be non-null. Otherwise the cell is the prefix, a space and the side, so an
            // empty prefix leaves a leading space.
            row[++order] = (dataFromResult && side == TestSide.None) ? result.SideUi : sidePrefix + " " + Side;
            row[++order] = Date;
            row[++order] = timeStr;

            return order;
        }

        #endregion Not-Public Methods
    }
}
