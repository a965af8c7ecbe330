/*
 * A WPF user control that gathers tests carrying up to three readings (both, left and right) and
 * groups tests from the same calendar day into report rows, drawing each reading on its own column
 * chart and the left/right imbalance on a line chart. AddResult takes one test and keeps only the
 * magnitudes of its readings. It then stores the test as a complete row, merges it into the
 * nearest compatible row of that day, or starts a new partial row; for partial tests
 * TryReplaceExistingResult may first exchange the incoming test with one already placed in a row.
 * Each row records the kinds of test it holds in a SideData bit set, keeps the tests in a
 * dictionary keyed by the same flags, and is ranked by RecordFullness from complete (0) to single
 * value (3). After every change the rows are re-sorted, charted and flattened into GuiResult lines
 * for the table, and Delete removes tests by TestId and feeds same-day single-test rows back
 * through AddResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for GenericReport.xaml
    /// </summary>
    public partial class GenericReport : UserControl
    {
        #region Fields

        /// <summary>
        /// Holds only the case flag chosen by the latest AddResult call. It is cleared at the start
        /// of every call and then given the single flag of the branch taken, so afterwards its
        /// counter is 0 (all readings zero) or 1.
        /// </summary>
        SideData _dataFlags;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Rows built by AddResult, each grouping at most one both, one left and one right reading.
        /// The property is replaced by a freshly sorted collection after every AddResult and
        /// Delete, so code holding an earlier instance will not see later rows. Row Index values
        /// are renumbered by AddResult's chart loop, not by Delete's final re-sort.
        /// </summary>
        public BindableCollection<Result> Results { get; private set; }
        /// <summary>
        /// Flat table lines, one per non-zero reading of each row in row order, with both, then
        /// left, then right. The list is rebuilt from scratch after each AddResult and Delete and
        /// becomes the table's ItemsSource.
        /// </summary>
        public BindableCollection<GuiResult> GuiResults { get; private set; }
        /// <summary>
        /// Returns the table's current selection. From the first AddResult on, the table is bound
        /// to GuiResults, so the selected items are GuiResult objects; before that the table shows
        /// the empty Results collection.
        /// </summary>
        public IList SelectedItems
        {
            get
            {
                return _resultsTable.SelectedItems;
            }
        }
        public Variable Variable { get; set; }
        /// <summary>
        /// This and the three title properties below have no backing field: they read and write the
        /// Text of named TextBlocks from the XAML, so they only work once InitializeComponent has
        /// run in the constructor.
        /// </summary>
        public string PreTitle
        {
            get
            {
                return _preTitle.Text;
            }
            set
            {
                _preTitle.Text = value;
            }
        }
        public string Title
        {
            get
            {
                return _title.Text;
            }
            set
            {
                _title.Text = value;
            }
        }
        public string SubTitle
        {
            get
            {
                return _subTitle.Text;
            }
            set
            {
                _subTitle.Text = value;
            }
        }
        public string SubTitleExtended
        {
            get
            {
                return _subTitleExtended.Text;
            }
            set
            {
                _subTitleExtended.Text = value;
            }
        }
        public double MaxYValue { get; set; }
        public double Difference { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// InitializeComponent must come first, because Initialize configures the named charts and
        /// table it creates. The protocol step header starts collapsed and only appears once
        /// AddProtocolStepHeader supplies its text.
        /// </summary>
        public GenericReport(Variable variable)
        {
            InitializeComponent();
            Variable = variable;
            _dataFlags = new SideData();

            Initialize();

            ProtocolStepHeader.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion Constructors

        /// <summary>
        /// Sets the header text and makes the header block visible. Nothing in this class collapses
        /// it again, so once shown it stays visible for the life of the control.
        /// </summary>
        public void AddProtocolStepHeader(string header)
        {
            ChartHeader.Text = header;
            ProtocolStepHeader.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Places one test into the rows and redraws everything. both, left and right are the
        /// test's readings; the three times are millisecond offsets from data.Taken at which each
        /// reading was taken. A reading of zero after Math.Abs means that side is absent. The first
        /// matching case wins, in this order: all three, both+left, both+right, left+right, left,
        /// right, both. If every reading is zero, no row changes, but sorting, titles, charts and
        /// the table are still rebuilt. data must be a TestBase with a Person, because its injuries
        /// are read.
        /// </summary>
        public void AddResult(ITestBase data, double both, double left, double right, int bothTime, int leftTime, int rightTime)
        {
            // The cast to TestBase is needed because Person is read from the concrete type. The
            // injury list is materialised once and scanned twice below.
            var injuries = (data as TestBase).Person.Injuries.ToList();

            // Picks the side of the first injury whose window contains the day the test was taken,
            // comparing calendar dates only, so both the InjuryDate day and the TreatmentEnd day
            // count as inside. With no such injury this is the enum default, and it is not stored
            // because Injured stays false.
            var injuredSide = injuries.Where(injury => data.Taken.Date >= injury.InjuryDate.Date && data.Taken.Date <= injury.TreatmentEnd.Date).Select(injury => injury.Side).FirstOrDefault();

            // Only magnitudes matter from here on: a negative reading is treated like its positive
            // value, so every > 0 check below means the side is present. For example, both = -120
            // becomes 120.
            both = Math.Abs(both);
            left = Math.Abs(left);
            right = Math.Abs(right);
            // Reset here so that only the flag of the branch chosen by this call remains set.
            _dataFlags.ClearFlags();

            // The new row is prepared up front so the injury fields can be filled in. It is only
            // added to Results in the branches that start a new row. When the test merges into an
            // existing row, this object is dropped, so the merged row keeps the injury state of
            // the test that created it. Index is provisional and is renumbered after sorting.
            var newResult = new Result
            {
                Index = Results.Count
            };

            // Same window test as above. On a match the row is marked injured with that side,
            // which the table later shows as the BodySide name.
            if(injuries.Any(injury => data.Taken.Date >= injury.InjuryDate.Date && data.Taken.Date <= injury.TreatmentEnd.Date))
            {
                newResult.Injured = true;
                newResult.InjuredSide = injuredSide;
            }
            else
            {
                newResult.Injured = false;
            }
            
            // B + L + R
            if (both > 0 && left > 0 && right > 0)
            {
                // A test carrying all three readings forms a complete row by itself. It is neither
                // merged with nor swapped into other rows.
                newResult.Both  = both;
                newResult.Left  = left;
                newResult.Right = right;

                // Each side's moment is the test time shifted by its offset: Taken 10:00:00 with
                // bothTime 1500 gives 10:00:01.5. These moments are what later tests are matched
                // against.
                newResult.BDateTime = data.Taken.AddMilliseconds(bothTime);
                newResult.LDateTime = data.Taken.AddMilliseconds(leftTime);
                newResult.RDateTime = data.Taken.AddMilliseconds(rightTime);

                var flag = SideData.Blr;
                _dataFlags.SetFlag(flag);

                // LrDifference is the left/right imbalance as a percentage of right: left 90 and
                // right 100 give |100 - 90| = 10. BlrDifference compares both with the sum of the
                // sides: both 180, left 90 and right 100 give |100 - 94.74|, about 5.26.
                newResult.LrDifference = Math.Abs(100 - ((newResult.Left / newResult.Right) * 100));
                newResult.BlrDifference = Math.Abs(100 - ((newResult.Both / (newResult.Left + newResult.Right)) * 100));

                // Fullness 0 marks a row with all three readings, which sorts first. 1 is
                // left+right, 2 is both plus one side, and 3 is a single reading.
                newResult.RecordFullness = 0;
                newResult.SideFlag.SetFlag(flag);
                newResult.Data.Add(flag, data);
                Results.Add(newResult);
            }
            else
            {
                // Before a partial test is matched, TryReplaceExistingResult may exchange it with
                // a test of the same kind already sitting in a row where the incoming one fits
                // closer in time. Whatever test comes back, possibly a different one, is what the
                // branches below place. The seven operands come back boxed in parameter order, so
                // each unboxing cast must name exactly the type that was stored: double for
                // readings, int for offsets.
                if (Results.Count > 0)
                {
                    var operands = TryReplaceExistingResult(data, both, left, right, bothTime, leftTime, rightTime);
                    data      = operands[0] as ITestBase;
                    both      = (double)operands[1];
                    left      = (double)operands[2];
                    right     = (double)operands[3];
                    bothTime  = (int)operands[4];
                    leftTime  = (int)operands[5];
                    rightTime = (int)operands[6];
                }

                // B + L
                if (both > 0 && left > 0)
                {
                    var flag = SideData.Bl;
                    // The earlier of the two offsets is used as this test's moment. For example,
                    // bothTime 3000 and leftTime 1000 measure distances from Taken plus one
                    // second.
                    var movingTime = bothTime < leftTime ? bothTime : leftTime;
                    _dataFlags.SetFlag(flag);

                    // A both+left test can only complete a row that so far holds just one
                    // right-only test taken on the same calendar day. Comparing ToShortDateString
                    // strings compares dates in the current culture's short format, ignoring the
                    // time of day.
                    var filteredResults = Results
                        .Where(res => res.SideFlag.HasFlag(SideData.R))
                        .Where(res => res.SideFlag.FlagsCounter == 1)
                        .Where(res => res.RDateTime.HasValue && res.RDateTime.Value.ToShortDateString() == data.Taken.ToShortDateString()).ToList();

                    if(filteredResults.Count > 0)
                    {
                        // Linear search for the candidate whose right moment is closest to this
                        // test's moment. counter marks the first candidate, which seeds the
                        // minimum, and the strict < keeps the earlier candidate on ties. Example:
                        // right moments 10:00 and 10:20 against 10:12 give gaps of 12 and 8
                        // minutes, so the 10:20 row wins.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            // The gap is built by subtracting the earlier moment from the later
                            // one, so it is never negative.
                            var differenceValue = result.RDateTime > data.Taken.AddMilliseconds(movingTime)
                                ? result.RDateTime - data.Taken.AddMilliseconds(movingTime)
                                : data.Taken.AddMilliseconds(movingTime) - result.RDateTime;

                            if(counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if(differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        // Merging fills the missing both and left readings into the right-only row
                        // and completes it. Both differences are computed against the row's
                        // existing right, fullness becomes 0, and the test is stored under the Bl
                        // key. The filter admitted only rows whose single test is right-only, so
                        // that key is not yet present and Dictionary.Add does not throw.
                        if(nearestResult != null)
                        {
                            nearestResult.Both  = both;
                            nearestResult.Left  = left;
                            nearestResult.BDateTime = data.Taken.AddMilliseconds(bothTime);
                            nearestResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                            nearestResult.LrDifference  = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                            nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                            nearestResult.RecordFullness = 0;
                        }
                    }
                    else
                    {
                        // No same-day right-only row exists, so the test starts a new row with
                        // fullness 2. A later lone right test can still complete it, because the
                        // right branch accepts Bl rows.
                        newResult.Both = both;
                        newResult.Left = left;

                        newResult.BDateTime = data.Taken.AddMilliseconds(bothTime);
                        newResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                        newResult.RecordFullness = 2;
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        Results.Add(newResult);
                    }
                }
                // B + R
                else if (both > 0 && right > 0)
                {
                    // Mirror of the both+left case with the sides swapped. The earlier of bothTime
                    // and rightTime is the test's moment, and only same-day rows holding a single
                    // left-only test can take it.
                    var flag = SideData.Br;
                    var movingTime = bothTime < rightTime ? bothTime : rightTime;
                    _dataFlags.SetFlag(flag);

                    var filteredResults = Results
                        .Where(res => res.SideFlag.HasFlag(SideData.L))
                        .Where(res => res.SideFlag.FlagsCounter == 1)
                        .Where(res => res.LDateTime.HasValue && res.LDateTime.Value.ToShortDateString() == data.Taken.ToShortDateString()).ToList();

                    if (filteredResults.Count > 0)
                    {
                        // Same nearest-row search as the both+left case, measured against each
                        // candidate's left moment.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            var differenceValue = result.LDateTime > data.Taken.AddMilliseconds(movingTime)
                                ? result.LDateTime - data.Taken.AddMilliseconds(movingTime)
                                : data.Taken.AddMilliseconds(movingTime) - result.LDateTime;

                            if (counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if (differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        // Completes the left-only row: fullness 0, and both differences use the
                        // row's existing left reading.
                        if (nearestResult != null)
                        {
                            nearestResult.Both = both;
                            nearestResult.Right = right;
                            nearestResult.BDateTime = data.Taken.AddMilliseconds(bothTime);
                            nearestResult.RDateTime = data.Taken.AddMilliseconds(rightTime);

                            nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                            nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                            nearestResult.RecordFullness = 0;
                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                        }
                    }
                    else
                    {
                        // New both+right row with fullness 2. A later lone left test can complete
                        // it, because the left branch accepts Br rows.
                        newResult.Both = both;
                        newResult.Right = right;

                        newResult.BDateTime = data.Taken.AddMilliseconds(bothTime);
                        newResult.RDateTime = data.Taken.AddMilliseconds(rightTime);

                        newResult.RecordFullness = 2;
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        Results.Add(newResult);
                    }
                }
                // R + L
                else if (right > 0 && left > 0)
                {
                    // A left+right test can only complete a row holding a single both-only test
                    // from the same day. Its moment is the earlier of the two offsets.
                    var flag = SideData.Lr;
                    var movingTime = leftTime < rightTime ? leftTime : rightTime;
                    _dataFlags.SetFlag(flag);

                    var filteredResults = Results
                        .Where(res =>
                        {
                            // HasValue is checked first, so the date comparison never reads a
                            // missing both moment.
                            return res.BDateTime.HasValue && ((res.SideFlag.HasFlag(SideData.B) && res.SideFlag.FlagsCounter == 1) && res.BDateTime.Value.ToShortDateString() == data.Taken.ToShortDateString());
                        }).ToList();

                    if (filteredResults.Count > 0)
                    {
                        // Same nearest-row search, measured against each candidate's both moment.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            var differenceValue = result.BDateTime > data.Taken.AddMilliseconds(movingTime)
                                ? result.BDateTime - data.Taken.AddMilliseconds(movingTime)
                                : data.Taken.AddMilliseconds(movingTime) - result.BDateTime;

                            if (counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if (differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        // Fills both sides into the both-only row, making it complete.
                        // BlrDifference can now use all three readings.
                        if (nearestResult != null)
                        {
                            nearestResult.Left = left;
                            nearestResult.Right = right;
                            
                            nearestResult.RDateTime = data.Taken.AddMilliseconds(rightTime);
                            nearestResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                            nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                            nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                            nearestResult.RecordFullness = 0;
                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                        }
                    }
                    else
                    {
                        // New left+right row with fullness 1. Only LrDifference can be computed
                        // yet. A later lone both test can complete the row, because the both
                        // branch accepts Lr rows.
                        newResult.Right = right;
                        newResult.Left = left;

                        newResult.RDateTime = data.Taken.AddMilliseconds(rightTime);
                        newResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                        newResult.LrDifference = Math.Abs(100 - ((newResult.Left / newResult.Right) * 100));

                        newResult.RecordFullness = 1;
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        Results.Add(newResult);
                    }
                }
                // L
                else if (left > 0)
                {
                    // A lone left reading can join a same-day row that lacks a left value. The row
                    // may hold both alone, right alone, one both+right test, or separate both and
                    // right tests.
                    var flag = SideData.L;
                    var movingTime = leftTime;
                    _dataFlags.SetFlag(flag);

                    // Candidate rows for a lone left value have no left yet. Either they hold
                    // exactly one of both, both+right or right from the same day. Or they hold
                    // both and right as two separate tests from the same day. The date check reads
                    // the both time, falling back to the right time when both is absent.
                    var filteredResults = Results
                        .Select(res => new { res, Date = res.BDateTime == null || res.BDateTime == DateTime.MinValue ? res.RDateTime : res.BDateTime })
                        .Where(c => {
                            return (((c.res.SideFlag.HasFlag(SideData.B) || c.res.SideFlag.HasFlag(SideData.Br) || c.res.SideFlag.HasFlag(SideData.R)) && c.res.SideFlag.FlagsCounter == 1) ||
                            ((c.res.SideFlag.HasFlag(SideData.B) && c.res.SideFlag.HasFlag(SideData.R)) && c.res.SideFlag.FlagsCounter == 2)) && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString();
                        })
                        .Select(c => c.res).ToList();

                    if (filteredResults.Count > 0)
                    {
                        // Same first-seeds-minimum search, with ties kept at the earlier list
                        // position. Here distance is measured from each row's earliest moment
                        // rather than a single side.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            // Each candidate's reference is its earliest known moment. MinValue
                            // entries are dropped and Min over nullable dates skips nulls, so a
                            // row with both at 10:05 and right at 10:02 is measured from 10:02.
                            var minDate = new List<DateTime?>() { result.BDateTime, result.LDateTime, result.RDateTime }.Where(t => t == null || t != DateTime.MinValue).Min();
                            TimeSpan? differenceValue = TimeSpan.Zero;
                            if (minDate > data.Taken.AddMilliseconds(movingTime))
                            {
                                differenceValue = minDate - data.Taken.AddMilliseconds(movingTime);
                            }
                            else
                            {
                                differenceValue = data.Taken.AddMilliseconds(movingTime) - minDate;
                            }

                            if (counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if (differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        if (nearestResult != null)
                        {
                            nearestResult.Left = left;
                            nearestResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                            // Both plus left gives fullness 2 unless the checks below lower it.
                            nearestResult.RecordFullness = 2;

                            // A right reading is present, either alone or from a both+right test,
                            // so the imbalance can be computed and the row is at least left+right
                            // (1). When that right reading came from the Br test, the row also has
                            // both and is complete (0).
                            if(nearestResult.SideFlag.HasFlag(SideData.R) || nearestResult.SideFlag.HasFlag(SideData.Br))
                            {
                                nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));

                                nearestResult.RecordFullness = 1;

                                if (nearestResult.SideFlag.HasFlag(SideData.Br))
                                {
                                    nearestResult.RecordFullness = 0;
                                }
                            }

                            // All three readings are present when both and right came from
                            // separate tests or from one both+right test, so BlrDifference is
                            // computed and fullness set to 0. Tracing the four candidate kinds:
                            // both alone ends at 2, right alone at 1, Br at 0, and both with right
                            // at 0.
                            if((nearestResult.SideFlag.HasFlag(SideData.B) && (nearestResult.SideFlag.HasFlag(SideData.R))) || nearestResult.SideFlag.HasFlag(SideData.Br))
                            {
                                nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                                nearestResult.RecordFullness = 0;
                            }
                            
                            // The test is recorded under L. The filter excluded rows with a left
                            // value, so the key is new.
                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                        }
                    }
                    else
                    {
                        // No candidate was found: a new single-reading row with fullness 3.
                        newResult.Left = left;

                        newResult.LDateTime = data.Taken.AddMilliseconds(leftTime);

                        newResult.RecordFullness = 3;
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        Results.Add(newResult);
                    }
                }
                // R
                else if (right > 0)
                {
                    // Mirror of the lone-left case. A right reading can join a same-day row
                    // holding both alone, left alone, one both+left test, or separate both and
                    // left tests.
                    var flag = SideData.R;
                    var movingTime = rightTime;
                    _dataFlags.SetFlag(flag);

                    // The same-day check reads the both moment, falling back to the left moment
                    // when both is missing or MinValue.
                    var filteredResults = Results
                        .Select(res => new { res, Date = res.BDateTime == null || res.BDateTime == DateTime.MinValue ? res.LDateTime : res.BDateTime })
                        .Where(c => {
                        return (((c.res.SideFlag.HasFlag(SideData.B) || c.res.SideFlag.HasFlag(SideData.Bl) || c.res.SideFlag.HasFlag(SideData.L)) && c.res.SideFlag.FlagsCounter == 1) ||
                        ((c.res.SideFlag.HasFlag(SideData.B) && c.res.SideFlag.HasFlag(SideData.L)) && c.res.SideFlag.FlagsCounter == 2)) && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString();
                    })
                        .Select(c => c.res).ToList();

                    if (filteredResults.Count > 0)
                    {
                        // Same search as in the left branch, measured from each candidate's
                        // earliest known moment.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            var minDate = new List<DateTime?>() { result.BDateTime, result.LDateTime, result.RDateTime }.Where(t => t == null || t != DateTime.MinValue).Min();
                            TimeSpan? differenceValue = TimeSpan.Zero;
                            if (minDate > data.Taken.AddMilliseconds(movingTime))
                            {
                                differenceValue = minDate - data.Taken.AddMilliseconds(movingTime);
                            }
                            else
                            {
                                differenceValue = data.Taken.AddMilliseconds(movingTime) - minDate;
                            }

                            if (counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if (differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        if (nearestResult != null)
                        {
                            nearestResult.Right = right;
                            nearestResult.RDateTime = data.Taken.AddMilliseconds(rightTime);

                            // Both plus right gives fullness 2 unless the checks below lower it.
                            nearestResult.RecordFullness = 2;

                            // Mirror of the left case. With a left reading present the row reaches
                            // 1, and when that left came from a both+left test the row is complete
                            // (0).
                            if (nearestResult.SideFlag.HasFlag(SideData.L) || nearestResult.SideFlag.HasFlag(SideData.Bl))
                            {
                                nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));

                                nearestResult.RecordFullness = 1;

                                if (nearestResult.SideFlag.HasFlag(SideData.Bl))
                                {
                                    nearestResult.RecordFullness = 0;
                                }
                            }

                            // All three readings exist when both and left came from separate tests
                            // or from one both+left test. Example: a row holding both and left as
                            // two tests ends at fullness 0.
                            if ((nearestResult.SideFlag.HasFlag(SideData.B) && (nearestResult.SideFlag.HasFlag(SideData.L))) || nearestResult.SideFlag.HasFlag(SideData.Bl))
                            {
                                nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                                nearestResult.RecordFullness = 0;
                            }

                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                        }
                    }
                    else
                    {
                        // New right-only row with fullness 3.
                        newResult.Right = right;

                        newResult.RDateTime = data.Taken.AddMilliseconds(rightTime);
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        newResult.RecordFullness = 3;

                        Results.Add(newResult);
                    }
                }
                // B
                else if (both > 0)
                {
                    // A lone both reading can join a same-day row that holds exactly one test, and
                    // that test must be left-only, right-only or left+right.
                    var flag = SideData.B;
                    var movingTime = bothTime;
                    _dataFlags.SetFlag(flag);

                    // The same-day check reads the left moment, or the right moment when left is
                    // missing or MinValue.
                    var filteredResults = Results
                        .Select(res => new { res, Date = res.LDateTime == null || res.LDateTime == DateTime.MinValue ? res.RDateTime : res.LDateTime })
                        .Where(c => {
                            // Rows already holding a both reading in any form are rejected, as are
                            // rows with more than one test.
                            if(c.res.SideFlag.HasFlag(SideData.L) || c.res.SideFlag.HasFlag(SideData.R) || c.res.SideFlag.HasFlag(SideData.Lr))
                            {
                                return c.res.SideFlag.FlagsCounter == 1 ? (c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString()) : false;
                            }
                            return false;
                        }).Select(c => c.res).ToList();

                    if (filteredResults.Count > 0)
                    {
                        // Same nearest-row search, using each candidate's earliest known moment.
                        Result nearestResult = null;
                        var counter = 0;
                        TimeSpan? minDifferenceValue = TimeSpan.Zero;

                        foreach (var result in filteredResults)
                        {
                            var minDate = new List<DateTime?>() { result.BDateTime, result.LDateTime, result.RDateTime }.Where(t => t == null || t != DateTime.MinValue).Min();
                            TimeSpan? differenceValue = TimeSpan.Zero;
                            if (minDate > data.Taken.AddMilliseconds(movingTime))
                            {
                                differenceValue = minDate - data.Taken.AddMilliseconds(movingTime);
                            }
                            else
                            {
                                differenceValue = data.Taken.AddMilliseconds(movingTime) - minDate;
                            }

                            if (counter == 0)
                            {
                                minDifferenceValue = differenceValue;
                                nearestResult = result;
                            }
                            else
                            {
                                if (differenceValue < minDifferenceValue)
                                {
                                    minDifferenceValue = differenceValue;
                                    nearestResult = result;
                                }
                            }

                            counter++;
                        }

                        if (nearestResult != null)
                        {
                            nearestResult.Both = both;
                            nearestResult.BDateTime = data.Taken.AddMilliseconds(bothTime);

                            // Joining a single-side row gives both plus one side (2). A left+right
                            // row is completed instead: BlrDifference is computed and fullness
                            // becomes 0. HasFlag(L) is false for an Lr-only row, so the first
                            // check does not touch it.
                            if (nearestResult.SideFlag.HasFlag(SideData.L) || nearestResult.SideFlag.HasFlag(SideData.R))
                            {
                                nearestResult.RecordFullness = 2;
                            }

                            if ((nearestResult.SideFlag.HasFlag(SideData.R) && nearestResult.SideFlag.HasFlag(SideData.L)) || nearestResult.SideFlag.HasFlag(SideData.Lr))
                            {
                                nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));

                                nearestResult.RecordFullness = 0;
                            }

                            nearestResult.SideFlag.SetFlag(flag);
                            nearestResult.Data.Add(flag, data);
                        }
                    }
                    else
                    {
                        // New both-only row with fullness 3.
                        newResult.Both = both;
                        newResult.BDateTime = data.Taken.AddMilliseconds(bothTime);

                        newResult.RecordFullness = 3;
                        newResult.SideFlag.SetFlag(flag);
                        newResult.Data.Add(flag, data);
                        Results.Add(newResult);
                    }
                }
            }

            // The collection is replaced by a sorted copy. Complete rows come first, then
            // left+right, then both plus one side, then single readings. Within each rank, rows
            // are ordered by the earliest Taken among their stored tests.
            Results = new BindableCollection<Result>(Results.OrderBy(t => t.RecordFullness).ThenBy(d => d.Data.Min(x => x.Value.Taken)));
            // Titles are reset on every call. They only get a change percentage below when at
            // least two rows have that reading.
            _leftChartTitle.Text = "Both";
            _centerChartTitle.Text = "Left";
            _rightChartTitle.Text = "Right";

            // Change between the first and last sorted rows that have a both reading, always taken
            // as a share of the larger value. First 80, last 100 gives 100 - 80 = +20%. First 100,
            // last 80 gives 80 - 100 = -20%. First 100, last 125 gives 100 - 80 = +20%. The result
            // is rounded to one decimal, and a plus sign marks zero or growth.
            if(Results.Count(t => t.Both > 0) > 1)
            {
                var first = Results.First(t => t.Both > 0).Both;
                var last = Results.Last(t => t.Both > 0).Both;
                var changingPercent = 0.0;

                if (first <= last)
                {
                    changingPercent = 100 - ((first / last) * 100);
                }
                else if (first > last)
                {
                    changingPercent = ((last / first) * 100) - 100;
                }
                _leftChartTitle.Text = $"Both {(changingPercent >= 0 ? "+": "")}{Math.Round(changingPercent, 1)}%";
            }

            // Same change calculation for left readings, shown in the center chart's title.
            if(Results.Count(t => t.Left > 0) > 1)
            {
                var first = Results.First(t => t.Left > 0).Left;
                var last = Results.Last(t => t.Left > 0).Left;
                var changingPercent = 0.0;

                if (first <= last)
                {
                    changingPercent = 100 - ((first / last) * 100);
                }
                else if (first > last)
                {
                    changingPercent = ((last / first) * 100) - 100;
                }
                _centerChartTitle.Text = $"Left {(changingPercent >= 0 ? "+" : "")}{Math.Round(changingPercent, 1)}%";
            }

            // Same change calculation for right readings, shown in the right chart's title.
            if (Results.Count(t => t.Right > 0) > 1)
            {
                var first = Results.First(t => t.Right > 0).Right;
                var last = Results.Last(t => t.Right > 0).Right;
                var changingPercent = 0.0;

                if (first <= last)
                {
                    changingPercent = 100 - ((first / last) * 100);
                }
                else if (first > last)
                {
                    changingPercent = ((last / first) * 100) - 100;
                }
                _rightChartTitle.Text = $"Right {(changingPercent >= 0 ? "+" : "")}{Math.Round(changingPercent, 1)}%";
            }

            // All three column charts are cleared and redrawn from the sorted rows, because
            // sorting can move any row to a new position.
            _leftChart.ClearSeries();
            _centerChart.ClearSeries();
            _rightChart.ClearSeries();

            // The line chart clears series 0 and sets its x range to one slot past the last row,
            // matching the 1-based x positions used below.
            _bottomChart.ClearSeries(0);
            _bottomChart.MaxX = Results.Count + 1;
            // The shared y limit of the three column charts is set to this call's largest reading
            // when that reading exceeds their current largest MaxY, or when that maximum is
            // infinite or NaN. A smaller reading leaves the limits as they were. The readings used
            // are the ones left after TryReplaceExistingResult.
            var maxValue = new List<ComponentXYPlotChartControl>() { _leftChart, _rightChart, _centerChart }.Max(t => t.MaxY);
            var bothLeftRightMax = new List<double>() { left, both, right}.Max();

            if (bothLeftRightMax > maxValue || double.IsInfinity(maxValue) || double.IsNaN(maxValue))
            {
                _leftChart.MaxY =
                    _centerChart.MaxY =
                    _rightChart.MaxY = bothLeftRightMax;
            }

            // Renumbers each row to its sorted position and plots every present reading at x =
            // index + 1; for example, the third row goes to x = 3. Delete later removes points at
            // the same Index + 1.
            for (int i = 0; i < Results.Count; i++)
            {
                var res = Results[i];
                res.Index = i;
                if (res.Both > 0)
                {
                    _leftChart.AddValue(0, i + 1, res.Both);
                }

                if (res.Left > 0)
                {
                    _centerChart.AddValue(0, i + 1, res.Left);
                }

                if (res.Right > 0)
                {
                    _rightChart.AddValue(0, i + 1, res.Right);
                }

                // The imbalance line only gets a point for rows that have both a left and a right
                // moment, so its x positions can have gaps.
                if(res.LDateTime != null && res.RDateTime != null)
                {
                    _bottomChart.AddValue(0, i + 1, res.LrDifference);
                }
                
            }

            // Builds the table lines as GenerateGuiResults does: each row yields a both, a left
            // and a right line, in that order, for every reading above zero.
            GuiResults = new BindableCollection<GuiResult>();

            foreach(var result in Results)
            {
                if(result.Both > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.BDateTime,
                        Side = TestSide.Both,
                        Value = result.Both,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    // The source test for the both line is looked up by the flag of the test that
                    // supplied it: the lone both test first, then both+left, both+right and all
                    // three.
                    if(result.SideFlag.HasFlag(SideData.B))
                    {
                        r.Data = result.Data[SideData.B];
                    }
                    else if(result.SideFlag.HasFlag(SideData.Bl))
                    {
                        r.Data = result.Data[SideData.Bl];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Br))
                    {
                        r.Data = result.Data[SideData.Br];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }

                if(result.Left > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.LDateTime,
                        Side = TestSide.Left,
                        Value = result.Left,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    // Source test for the left line: the lone left test first, then both+left,
                    // left+right and all three.
                    if (result.SideFlag.HasFlag(SideData.L))
                    {
                        r.Data = result.Data[SideData.L];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Bl))
                    {
                        r.Data = result.Data[SideData.Bl];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Lr))
                    {
                        r.Data = result.Data[SideData.Lr];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }

                if (result.Right > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.RDateTime,
                        Side = TestSide.Right,
                        Value = result.Right,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    // Source test for the right line: the lone right test first, then both+right,
                    // left+right and all three.
                    if (result.SideFlag.HasFlag(SideData.R))
                    {
                        r.Data = result.Data[SideData.R];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Br))
                    {
                        r.Data = result.Data[SideData.Br];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Lr))
                    {
                        r.Data = result.Data[SideData.Lr];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }
            }
            // From the first call on, the table is bound to the line list rather than to Results.
            _resultsTable.ItemsSource = GuiResults;
        }

        /// <summary>
        /// Removes the given tests from their rows by TestId and rebalances the table. Each test
        /// must expose a TestId at run time, because it is read through dynamic binding. Chart
        /// points of emptied sides are removed in place and rows left with no tests are dropped.
        /// Same-day single-test rows of the removed kind are taken out and fed back through
        /// AddResult, so they can merge into rows that just lost a reading. Finally the rows are
        /// re-sorted and the table lines regenerated.
        /// </summary>
        public void Delete(IEnumerable<ITestBase> tests)
        {
            var keysForDelete = new List<byte>();
            var resultsForDelete = new List<Result>();

            foreach (var test in tests)
            {
                dynamic dTest = test;

                // Pairs each row with every test it stores and keeps the rows holding a test with
                // this TestId.
                var suitableResults = Results.SelectMany(res => res.Data.Values, (res, dataCollection) => new { res, dataCollection })
                .Where(c => ((dynamic)c.dataCollection).TestId == dTest.TestId)
                .Select(c => c.res).ToList();
                var toDelete = new List<Result>();

                foreach (var result in suitableResults)
                {
                    // RemoveData zeroes the readings that test supplied, clears its flags,
                    // recomputes fullness and returns the key it was stored under.
                    byte key = result.RemoveData(test);
                    keysForDelete.Add(key);

                    // Index is the row's position from the last chart rebuild, so its points sit
                    // at Index + 1.
                    int index = result.Index;

                    // Only sides now at zero lose their column point. Readings supplied by other
                    // tests in the same row stay plotted.
                    if(result.Both == 0)
                    {
                        _leftChart.RemoveValue(0, index + 1);
                    }

                    if(result.Left == 0)
                    {
                        _centerChart.RemoveValue(0, index + 1);
                    }

                    if(result.Right == 0)
                    {
                        _rightChart.RemoveValue(0, index + 1);
                    }

                    // Fullness 0, 2 or 3 after removal, or no tests left in the row.
                    if (result.RecordFullness > 1 || result.RecordFullness == 0 || result.Data.Count == 0)
                    {
                        _bottomChart.RemoveValue(0, index + 1);
                    }
                    

                    // A row with no tests left is dropped from Results.
                    if (result.Data.Count == 0)
                    {
                        Results.Remove(result);
                    }

                    //ищем значения, которые близки по дате
                    toDelete = Results.Where(t => t.SideFlag.HasFlag(key) && t.SideFlag.FlagsCounter == 1 && t.Data[key].Taken.ToShortDateString() == test.Taken.ToShortDateString()).ToList();
                }

                resultsForDelete.AddRange(toDelete);
            }
            
            // Each collected row is taken out, and its single stored test is re-added with the
            // same readings so AddResult can merge it into the nearest fitting row. Offsets are
            // recovered from the stored moments: a left moment of 10:00:02.5 with Taken 10:00:00
            // gives leftWaitingTime 2500, and Convert.ToInt32 rounds any fractional millisecond.
            foreach(var result in resultsForDelete)
            {
                Results.Remove(result);

                // These rows hold exactly one test, so the first stored test is the one that
                // supplied every reading in the row.
                var restData = result.Data.Values.FirstOrDefault();

                double both         = result.Both;
                double left         = result.Left;
                double right        = result.Right;
                var bothWaitingTime = 0;
                var leftWaitingTime = 0;
                var rightWaitingTime = 0;

                if (both > 0)
                {
                    bothWaitingTime = Convert.ToInt32((result.BDateTime - restData.Taken).Value.TotalMilliseconds);
                }

                if (left > 0)
                {
                    leftWaitingTime = Convert.ToInt32((result.LDateTime - restData.Taken).Value.TotalMilliseconds);
                }

                if (right > 0)
                {
                    rightWaitingTime = Convert.ToInt32((result.RDateTime - restData.Taken).Value.TotalMilliseconds);
                }

                AddResult(restData, both, left, right, bothWaitingTime, leftWaitingTime, rightWaitingTime);
            }

            // Same ordering as in AddResult. Index is not renumbered here, and GenerateGuiResults
            // only rebuilds the table lines.
            Results = new BindableCollection<Result>(Results.OrderBy(t => t.RecordFullness).ThenBy(d => d.Data.Min(x => x.Value.Taken)));
            GenerateGuiResults();
        }

        /// <summary>
        /// Looks for a same-day row that already holds a test of the same kind as the incoming one,
        /// alongside other tests. It checks whether the incoming test lies closer to that row's
        /// other moments than the row's own test does. If so, the incoming test takes that place,
        /// and the displaced test, with its readings and recovered offsets, is returned instead for
        /// the caller to place. The result is always a seven-element array in parameter order:
        /// data, both, left, right, bothTime, leftTime, rightTime.
        /// </summary>
        private object[] TryReplaceExistingResult(ITestBase data, double both, double left, double right, int bothTime, int leftTime, int rightTime)
        {
            // Boxed copies of the operands. The swaps below overwrite slots in place, keeping
            // readings as double and offsets as int, so the caller's unboxing casts succeed.
            object[] crossOperand = new object[] { data, both, left, right, bothTime, leftTime, rightTime };
            var tempFlag = new byte();
            var movingTime = new DateTime();
            //ищем значения, которые близки по дате
            var filteredResults = new List<Result>();

            // The branch order matches AddResult's, so tempFlag is the flag the caller would
            // assign. For paired tests, movingTime is the absolute moment of the earlier offset:
            // bothTime 2000 and leftTime 500 give Taken plus half a second.
            if (both > 0 && left > 0)
            {
                tempFlag = SideData.Bl;
                movingTime = bothTime >= leftTime ? data.Taken.AddMilliseconds(leftTime) : data.Taken.AddMilliseconds(bothTime);

                // Candidates hold this same pair kind plus exactly one other test and share the
                // calendar day. The day comes from the both moment, or the side moment when both
                // is missing or MinValue.
                filteredResults = Results
                    .Select(res => new { res, Date = res.BDateTime == null || res.BDateTime == DateTime.MinValue ? res.LDateTime : res.BDateTime })
                    .Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter == 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString())
                    .Select(c => c.res).ToList();
            }
            else if (both > 0 && right > 0)
            {
                tempFlag = SideData.Br;
                movingTime = bothTime >= rightTime ? data.Taken.AddMilliseconds(rightTime) : data.Taken.AddMilliseconds(bothTime);

                filteredResults = Results
                    .Select(res => new { res, Date = res.BDateTime == null || res.BDateTime == DateTime.MinValue ? res.RDateTime : res.BDateTime })
                    .Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter == 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString())
                    .Select(c => c.res).ToList();
            }
            else if (left > 0 && right > 0)
            {
                tempFlag = SideData.Lr;
                movingTime = leftTime >= rightTime ? data.Taken.AddMilliseconds(rightTime) : data.Taken.AddMilliseconds(leftTime);

                filteredResults = Results
                    .Select(res => new { res, Date = res.BDateTime == null || res.BDateTime == DateTime.MinValue ? res.RDateTime : res.LDateTime })
                    .Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter == 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString())
                    .Select(c => c.res).ToList();
            }
            else if (left > 0)
            {
                // For a lone side, candidates are rows holding a test of this kind plus at least
                // one other test from the same day.
                tempFlag = SideData.L;
                movingTime = data.Taken.AddMilliseconds(leftTime);

                filteredResults = Results.Select(res => new { res, Date = res.LDateTime })
                    .Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter >= 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString())
                    .Select(c => c.res).ToList();
            }
            else if (right > 0)
            {
                tempFlag = SideData.R;
                movingTime = data.Taken.AddMilliseconds(rightTime);

                filteredResults = Results.Select(res => new { res, Date = res.RDateTime })
                    .Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter >= 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString())
                    .Select(c => c.res).ToList();
            }
            else if (both > 0)
            {
                // A lone both test looks for rows holding a both test plus at least one other test
                // from the same day.
                tempFlag = SideData.B;
                movingTime = data.Taken.AddMilliseconds(bothTime);

                filteredResults = Results.Select(res => new { res, Date = res.BDateTime }).Where(c => c.res.SideFlag.HasFlag(tempFlag) && c.res.SideFlag.FlagsCounter >= 2 && c.Date.Value.ToShortDateString() == data.Taken.ToShortDateString()).Select(c => c.res).ToList();
            }

            // The search is repeated after every swap and stops when a pass chooses no row.
            var nearestResultFound = false;

            while (!nearestResultFound)
            {
                // Both spans start at zero on every pass. A candidate is chosen only when
                // difference is strictly below minDifferenceValue.
                var nearestResult = default(Result);
                TimeSpan? minDifferenceValue = TimeSpan.Zero;
                TimeSpan? difference = TimeSpan.Zero;

                foreach (var result in filteredResults)
                {
                    var tempDateList = new List<DateTime?>();
                    var closestDate = default(DateTime?);

                    switch (tempFlag)
                    {
                        // For a left test, the reference is the row's earliest both or right
                        // moment, with MinValue dropped and nulls skipped by Min.
                        // minDifferenceValue is the gap from the row's current left to that
                        // reference, and difference is the gap from the incoming left moment.
                        // Example: reference 10:00, row left 10:30 and incoming left 10:05 give 30
                        // minutes against 5, so the row is chosen.
                        case SideData.L:
                            {
                                tempDateList.Add(result.BDateTime);
                                tempDateList.Add(result.RDateTime);

                                closestDate = tempDateList.Where(t => t == null || t != DateTime.MinValue).Min();

                                minDifferenceValue = result.LDateTime >= closestDate ? result.LDateTime - closestDate : closestDate - result.LDateTime;
                                difference = closestDate >= movingTime ? closestDate - movingTime : movingTime - closestDate;

                                break;
                            }
                        // Mirror for a right test, measured against the row's earliest both or
                        // left moment.
                        case SideData.R:
                            {
                                tempDateList.Add(result.BDateTime);
                                tempDateList.Add(result.LDateTime);

                                closestDate = tempDateList.Where(t => t == null || t != DateTime.MinValue).Min();

                                minDifferenceValue = closestDate >= result.RDateTime ? closestDate - result.RDateTime : result.RDateTime - closestDate;
                                difference = closestDate >= movingTime ? closestDate - movingTime : movingTime - closestDate;

                                break;
                            }
                        case SideData.B:
                            {
                                tempDateList.Add(result.LDateTime);
                                tempDateList.Add(result.RDateTime);
                                break;
                            }
                        case SideData.Bl:
                            {
                                tempDateList.Add(result.RDateTime);
                                break;
                            }
                        case SideData.Br:
                            {
                                tempDateList.Add(result.LDateTime);
                                break;
                            }
                        case SideData.Lr:
                            {
                                tempDateList.Add(result.BDateTime);
                                break;
                            }
                    }

                    // Later qualifying rows overwrite earlier ones, so the last qualifying row in
                    // list order is the one swapped.
                    if (difference < minDifferenceValue)
                    {
                        nearestResult = result;
                    }
                }

                // A chosen row receives the incoming test and readings in place of its own. The
                // row's old test, readings and recovered offsets go into crossOperand, so the next
                // pass and the caller work with the displaced test.
                if (nearestResult != null)
                {
                    switch (tempFlag)
                    {
                        case SideData.L:
                            {
                                // The displaced left offset is recovered from its moment and its
                                // test time: LDateTime 10:00:03 with Taken 10:00:00 gives 3000 ms.
                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempLeft = nearestResult.Left;
                                var tempWatingTime = Convert.ToInt32((nearestResult.LDateTime - tempData.Taken).Value.TotalMilliseconds);

                                // The dictionary entry is overwritten under the same key, so
                                // SideFlag, FlagsCounter and RecordFullness remain accurate. The
                                // new left moment is the incoming test time plus its own offset.
                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Left = (double)crossOperand[2];
                                nearestResult.LDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[5]);

                                crossOperand[0] = tempData;
                                crossOperand[2] = tempLeft;
                                crossOperand[5] = tempWatingTime;

                                // Differences are refreshed only where their partners exist: the
                                // imbalance needs a right reading, and the full comparison needs
                                // both and right.
                                if (nearestResult.SideFlag.HasFlag(SideData.R) || nearestResult.SideFlag.HasFlag(SideData.Br))
                                {
                                    nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                                }

                                if ((nearestResult.SideFlag.HasFlag(SideData.B) && nearestResult.SideFlag.HasFlag(SideData.R)) || nearestResult.SideFlag.HasFlag(SideData.Br))
                                {
                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }

                                break;
                            }
                        case SideData.R:
                            {
                                // Mirror of the left swap for a right test. The displaced right
                                // offset is recovered from RDateTime minus the old test's Taken.
                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempRight = nearestResult.Right;
                                var tempWatingTime = Convert.ToInt32((nearestResult.RDateTime - tempData.Taken).Value.TotalMilliseconds);

                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Right = (double)crossOperand[3];
                                nearestResult.RDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[6]);

                                crossOperand[0] = tempData;
                                crossOperand[3] = tempRight;
                                crossOperand[6] = tempWatingTime;

                                if (nearestResult.SideFlag.HasFlag(SideData.L) || nearestResult.SideFlag.HasFlag(SideData.Bl))
                                {
                                    nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                                }

                                if ((nearestResult.SideFlag.HasFlag(SideData.B) && nearestResult.SideFlag.HasFlag(SideData.L)) || nearestResult.SideFlag.HasFlag(SideData.Bl))
                                {
                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }

                                break;
                            }
                        // For a both+left test, the both and left readings and both offsets are
                        // exchanged together. The differences are refreshed only when the row also
                        // holds a lone right test.
                        case SideData.Bl:
                            {
                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempBoth = nearestResult.Both;
                                var tempBothWatingTime = Convert.ToInt32((nearestResult.BDateTime - tempData.Taken).Value.TotalMilliseconds);

                                double tempLeft = nearestResult.Left;
                                var tempLeftWatingTime = Convert.ToInt32((nearestResult.LDateTime - tempData.Taken).Value.TotalMilliseconds);

                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Both = (double)crossOperand[1];
                                nearestResult.BDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[4]);

                                nearestResult.Left = (double)crossOperand[2];
                                nearestResult.LDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[5]);

                                crossOperand[0] = tempData;
                                crossOperand[1] = tempBoth;
                                crossOperand[4] = tempBothWatingTime;

                                crossOperand[2] = tempLeft;
                                crossOperand[5] = tempLeftWatingTime;

                                if (nearestResult.SideFlag.HasFlag(SideData.R))
                                {
                                    nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }
                                break;
                            }
                        // Mirror of the both+left swap with right in place of left. The
                        // differences need a lone left test in the row.
                        case SideData.Br:
                            {

                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempBoth = nearestResult.Both;
                                var tempBothWatingTime = Convert.ToInt32((nearestResult.BDateTime - tempData.Taken).Value.TotalMilliseconds);

                                double tempRight = nearestResult.Right;
                                var tempRightWatingTime = Convert.ToInt32((nearestResult.RDateTime - tempData.Taken).Value.TotalMilliseconds);

                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Both = (double)crossOperand[1];
                                nearestResult.BDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[4]);

                                nearestResult.Right = (double)crossOperand[3];
                                nearestResult.RDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[6]);

                                crossOperand[0] = tempData;
                                crossOperand[1] = tempBoth;
                                crossOperand[4] = tempBothWatingTime;

                                crossOperand[3] = tempRight;
                                crossOperand[6] = tempRightWatingTime;

                                if (nearestResult.SideFlag.HasFlag(SideData.L))
                                {
                                    nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));
                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }
                                break;
                            }
                        // Swaps the both reading and offset. BlrDifference is refreshed only when
                        // left and right are both present, as separate tests or as one left+right
                        // test.
                        case SideData.B:
                            {
                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempBoth = nearestResult.Both;
                                var tempBothWatingTime = Convert.ToInt32((nearestResult.BDateTime - tempData.Taken).Value.TotalMilliseconds);

                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Both = (double)crossOperand[1];
                                nearestResult.BDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[4]);

                                crossOperand[0] = tempData;
                                crossOperand[1] = tempBoth;
                                crossOperand[4] = tempBothWatingTime;

                                if ((nearestResult.SideFlag.HasFlag(SideData.L) && nearestResult.SideFlag.HasFlag(SideData.R)) || nearestResult.SideFlag.HasFlag(SideData.Lr))
                                {
                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }

                                break;
                            }
                        // Both side readings and offsets are replaced together, so LrDifference is
                        // always recomputed. BlrDifference also needs a lone both test.
                        case SideData.Lr:
                            {
                                ITestBase tempData = nearestResult.Data[tempFlag];
                                double tempLeft = nearestResult.Left;
                                var tempLeftWatingTime = Convert.ToInt32((nearestResult.LDateTime - tempData.Taken).Value.TotalMilliseconds);

                                double tempRight = nearestResult.Right;
                                var tempRightWatingTime = Convert.ToInt32((nearestResult.RDateTime - tempData.Taken).Value.TotalMilliseconds);

                                nearestResult.Data[tempFlag] = crossOperand[0] as ITestBase;
                                nearestResult.Left = (double)crossOperand[2];
                                nearestResult.LDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[5]);

                                nearestResult.Right = (double)crossOperand[3];
                                nearestResult.RDateTime = nearestResult.Data[tempFlag].Taken.AddMilliseconds((int)crossOperand[6]);

                                crossOperand[0] = tempData;
                                crossOperand[2] = tempLeft;
                                crossOperand[5] = tempLeftWatingTime;
                                crossOperand[3] = tempRight;
                                crossOperand[6] = tempRightWatingTime;

                                nearestResult.LrDifference = Math.Abs(100 - ((nearestResult.Left / nearestResult.Right) * 100));

                                if (nearestResult.SideFlag.HasFlag(SideData.B))
                                {

                                    nearestResult.BlrDifference = Math.Abs(100 - ((nearestResult.Both / (nearestResult.Left + nearestResult.Right)) * 100));
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // A pass that chooses no row ends the loop, and the current operands, swapped
                    // or not, are returned.
                    nearestResultFound = true;
                }
            }

            return crossOperand;
        }

        /// <summary>
        /// Rebuilds the table lines from Results without touching the charts. Delete uses it after
        /// it has already removed the affected chart points itself. It yields the same lines, in
        /// the same order, as the end of AddResult.
        /// </summary>
        private void GenerateGuiResults()
        {
            GuiResults = new BindableCollection<GuiResult>();

            foreach (var result in Results)
            {
                if (result.Both > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.BDateTime,
                        Side = TestSide.Both,
                        Value = result.Both,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    if (result.SideFlag.HasFlag(SideData.B))
                    {
                        r.Data = result.Data[SideData.B];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Bl))
                    {
                        r.Data = result.Data[SideData.Bl];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Br))
                    {
                        r.Data = result.Data[SideData.Br];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }

                if (result.Left > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.LDateTime,
                        Side = TestSide.Left,
                        Value = result.Left,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    if (result.SideFlag.HasFlag(SideData.L))
                    {
                        r.Data = result.Data[SideData.L];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Bl))
                    {
                        r.Data = result.Data[SideData.Bl];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Lr))
                    {
                        r.Data = result.Data[SideData.Lr];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }

                if (result.Right > 0)
                {
                    var r = new GuiResult()
                    {
                        DateTime = result.RDateTime,
                        Side = TestSide.Right,
                        Value = result.Right,
                        InjuredSide = result.Injured ? Enum.GetName(typeof(BodySide), result.InjuredSide) : string.Empty
                    };

                    if (result.SideFlag.HasFlag(SideData.R))
                    {
                        r.Data = result.Data[SideData.R];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Br))
                    {
                        r.Data = result.Data[SideData.Br];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Lr))
                    {
                        r.Data = result.Data[SideData.Lr];
                    }
                    else if (result.SideFlag.HasFlag(SideData.Blr))
                    {
                        r.Data = result.Data[SideData.Blr];
                    }

                    GuiResults.Add(r);
                }
            }
            _resultsTable.ItemsSource = GuiResults;
        }

        #region Event Handlers

        protected void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Sets up the three column charts the same way apart from each series' own numeric
        /// argument: y starts at 0, axes, markers and legend are hidden, and floating value labels
        /// are shown. The line chart keeps its y axis without the stroke, has y capped at 50 and x
        /// starting at 0, and shows labels. Results is created here and bound to the table until
        /// the first AddResult rebinds it to GuiResults.
        /// </summary>
        private void Initialize()
        {
            _leftChart.MinY = 0;
            _leftChart.ClearSeries();
            _leftChart.AddSeries("", "Column", 5472819);
            _leftChart.ToggleAxisVisibility("x", false);
            _leftChart.ToggleAxisVisibility("y", false);
            _leftChart.HideMarkers();
            _leftChart.HideLegend();
            _leftChart.AxisXTitle = "";
            _leftChart.AxisYTitle = "";
            _leftChart.SetMarker(TestSide.Empty, 0);
            _leftChart.ShowFloatLabels();

            _centerChart.MinY = 0;
            _centerChart.ClearSeries();
            _centerChart.AddSeries("", "Column", 11754786);
            _centerChart.ToggleAxisVisibility("x", false);
            _centerChart.ToggleAxisVisibility("y", false);
            _centerChart.HideMarkers();
            _centerChart.HideLegend();
            _centerChart.AxisXTitle = "";
            _centerChart.AxisYTitle = "";
            _centerChart.SetMarker(TestSide.Empty, 0);
            _centerChart.ShowFloatLabels();

            _rightChart.MinY = 0;
            _rightChart.ClearSeries();
            _rightChart.AddSeries("", "Column", 3232915);
            _rightChart.ToggleAxisVisibility("x", false);
            _rightChart.ToggleAxisVisibility("y", false);
            _rightChart.HideMarkers();
            _rightChart.HideLegend();
            _rightChart.AxisXTitle = "";
            _rightChart.AxisYTitle = "";
            _rightChart.SetMarker(TestSide.Empty, 0);
            _rightChart.ShowFloatLabels();

            _bottomChart.ClearSeries();
            _bottomChart.AddSeries("", "LineSymbols", 16753408);
            _bottomChart.ToggleAxisVisibility("x", false);
            _bottomChart.HideMarkers();
            _bottomChart.HideLegend();
            _bottomChart.AxisXTitle = "";
            _bottomChart.AxisYTitle = "";
            _bottomChart.MaxY = 50;
            _bottomChart.MinX = 0;
            _bottomChart.SetMarker(TestSide.Empty, 0);
            _bottomChart.SetMarker(TestSide.Unknown, 50);
            _bottomChart.HideAxisStroke("y");
            _bottomChart.ShowLabels();

            Results = new BindableCollection<Result>();
            _resultsTable.ItemsSource = Results;
        }

        #endregion Methods

        #region classes

        /// <summary>
        /// A small bit set of test kinds. Each constant is a separate bit, so a row can hold
        /// several kinds at once, and FlagsCounter counts the distinct kinds set. The combined
        /// kinds Lr, Bl, Br and Blr are bits of their own for one test carrying several readings,
        /// not unions of B, L and R, so HasFlag(L) is false for a row holding only an Lr test.
        /// </summary>
        public class SideData
        {
            public const byte None = 0;
            //Both
            public const byte B = 1;
            //Left
            public const byte L = 2;
            //Right
            public const byte R = 4;
            //Left & Right
            public const byte Lr = 8;

            /// <summary>
            /// Kinds for one test carrying both+left, both+right, or all three readings.
            /// </summary>
            public const byte Bl = 16;
            public const byte Br = 32;
            public const byte Blr = 64;

            /// <summary>
            /// Kept in step with Flags by SetFlag and ClearFlag. Assigning Flags directly does not
            /// update it.
            /// </summary>
            public int FlagsCounter { get; private set; }
            public byte Flags { get; set; }
            /// <summary>
            /// True when every bit of flag is set, so HasFlag(None) is always true.
            /// </summary>
            public bool HasFlag(byte flag)
            {
                return ((Flags & flag) == flag);
            }

            /// <summary>
            /// Setting a flag that is already set, or None, changes nothing, so a kind is never
            /// counted twice. Example: SetFlag(B) then SetFlag(R) gives Flags 5 and FlagsCounter 2.
            /// </summary>
            public void SetFlag(byte flag)
            {
                if (!HasFlag(flag) && flag > 0)
                {
                    Flags |= flag;
                    FlagsCounter++;
                }
            }

            public void ClearFlag(byte flag)
            {
                if (HasFlag(flag) && flag > 0)
                {
                    // Flags ^ flag turns the flag's bits off, since they were on, and the AND
                    // keeps every other bit. Flags 5 with R (4) removed gives 5 & 1 = 1.
                    Flags = (byte)(Flags & (Flags ^ flag));
                    FlagsCounter--;
                }
            }

            public void ClearFlags()
            {
                if (Flags > 0)
                {
                    Flags = 0;
                    FlagsCounter = 0;
                }
            }
        }

        /// <summary>
        /// One report row. It holds at most one both, one left and one right reading, each with the
        /// moment it was taken, the two percentage differences and the injury mark. The tests that
        /// supplied the readings are keyed by their SideData flag, which SideFlag mirrors.
        /// </summary>
        public class Result
        {
            public Result()
            {
            }

            public int Index { get; set; }
            /// <summary>
            /// 0 means all three readings, 1 left and right, 2 both and one side, 3 a single
            /// reading. Lower values sort first.
            /// </summary>
            public int RecordFullness { get; set; }
            /// <summary>
            /// Moment of each reading, the test time plus its offset. Null when that side is absent
            /// or was removed.
            /// </summary>
            public DateTime? BDateTime { get; set; }
            public DateTime? LDateTime { get; set; }
            public DateTime? RDateTime { get; set; }
            public double Both { get; set; }
            public double Left { get; set; }
            public double Right { get; set; }
            /// <summary>
            /// |100 - Left/Right*100|. It is 0 when left equals right and stays 0 until both sides
            /// are known.
            /// </summary>
            public double LrDifference { get; set; }
            /// <summary>
            /// |100 - Both/(Left+Right)*100|. For example, both 200 with sides 100 and 100 gives 0.
            /// </summary>
            public double BlrDifference { get; set; }
            /// <summary>
            /// Taken from the test that created the row. Merges into the row do not change it.
            /// </summary>
            public bool Injured { get; set; }
            public BodySide InjuredSide { get; set; }

            /// <summary>
            /// Data keys and SideFlag bits are set together when a test is added and cleared
            /// together in RemoveData, so each stored test has one matching bit.
            /// </summary>
            public SideData SideFlag = new SideData();
            public Dictionary<byte, ITestBase> Data = new Dictionary<byte, ITestBase>();

            /// <summary>
            /// Removes every stored test with the same TestId as data and zeroes the values that
            /// test supplied. Each case is the SideData flag of the test it removes. Fullness
            /// is then recomputed from the flags that remain.
            /// </summary>
            public byte RemoveData(ITestBase data)
            {
                // Matching keys are gathered while enumerating a copy of Data and removed
                // afterwards.
                var keysForRemove = new List<byte>();
                byte key = 0;

                // TestId is read through dynamic binding on both sides, so data and every stored
                // test need a TestId at run time.
                dynamic dData = data;
                foreach (var item in
                    Data.ToDictionary(d => d.Key, d => d.Value).Where(t => ((dynamic)t.Value).TestId == dData.TestId))
                {
                    key = item.Key;
                    keysForRemove.Add(key);
                    // Readings are zeroed by kind, even if another stored test still supplies a
                    // partner value. For example, removing a lone left test clears LrDifference
                    // although right remains.
                    switch (key)
                    {
                        case SideData.B:
                            {
                                Both = 0;
                                BDateTime = null;
                                BlrDifference = 0;
                                break;
                            }
                        case SideData.L:
                            {
                                Left = 0;
                                LDateTime = null;
                                LrDifference = 0;
                                break;
                            }
                        case SideData.R:
                            {
                                Right = 0;
                                RDateTime = null;
                                LrDifference = 0;
                                break;
                            }
                        case SideData.Lr:
                            {
                                Left = 0;
                                Right = 0;
                                LDateTime = null;
                                RDateTime = null;
                                LrDifference = 0;
                                break;
                            }
                        case SideData.Bl:
                            {
                                Both = 0;
                                Left = 0;
                                BDateTime = null;
                                LDateTime = null;
                                BlrDifference = 0;
                                LrDifference = 0;
                                break;
                            }
                        case SideData.Br:
                            {
                                Both = 0;
                                Right = 0;
                                BDateTime = null;
                                RDateTime = null;
                                BlrDifference = 0;
                                LrDifference = 0;
                                break;
                            }
                        case SideData.Blr:
                            {
                                Both = 0;
                                Left = 0;
                                Right = 0;
                                BDateTime = null;
                                LDateTime = null;
                                RDateTime = null;
                                BlrDifference = 0;
                                LrDifference = 0;
                                break;
                            }
                    }
                    // Cleared once per matching test, so FlagsCounter drops by one for each test
                    // removed.
                    SideFlag.ClearFlag(key);
                }

                foreach (var keyForRemove in keysForRemove)
                {
                    Data.Remove(keyForRemove);
                }

                // A counter of 0 leaves fullness unchanged, and Delete then drops the emptied row.
                // Example: a row with B, L and R tests that loses L keeps B and R, counter 2,
                // fullness 2. A row with B and Lr tests that loses B keeps Lr alone, counter 1,
                // fullness 1.
                switch (SideFlag.FlagsCounter)
                {
                    case 1:
                        {
                            RecordFullness = 3;
                            if (SideFlag.HasFlag(SideData.Bl) || SideFlag.HasFlag(SideData.Br))
                            {
                                RecordFullness = 2;
                            }

                            if (SideFlag.HasFlag(SideData.Lr))
                            {
                                RecordFullness = 1;
                            }

                            if (SideFlag.HasFlag(SideData.Blr))
                            {
                                RecordFullness = 0;
                            }
                            break;
                        }
                    case 2:
                        {
                            if ((SideFlag.HasFlag(SideData.B) && SideFlag.HasFlag(SideData.L)) || (SideFlag.HasFlag(SideData.B) && SideFlag.HasFlag(SideData.R)))
                            {
                                RecordFullness = 2;
                            }
                            else if (SideFlag.HasFlag(SideData.L) && SideFlag.HasFlag(SideData.R))
                            {
                                RecordFullness = 1;
                            }
                            else if ((SideFlag.HasFlag(SideData.Br) && SideFlag.HasFlag(SideData.L)) || ((SideFlag.HasFlag(SideData.Bl) && SideFlag.HasFlag(SideData.R)) || (SideFlag.HasFlag(SideData.B) && SideFlag.HasFlag(SideData.Lr))))
                            {
                                RecordFullness = 0;
                            }
                            break;
                        }
                    case 3:
                        {
                            RecordFullness = 0;
                            break;
                        }
                }

                // Returns the key of the last matching test, or None (0) when no stored test had
                // that TestId.
                return key;
            }
        }

        /// <summary>
        /// One table line: a single reading of one side, with its moment, the test that supplied
        /// it, and the injured side's BodySide name or an empty string.
        /// </summary>
        public class GuiResult
        {
            public GuiResult()
            {
            }

            public ITestBase Data { get; set; }
            public DateTime? DateTime { get; set; }
            public TestSide Side { get; set; }
            public double Value { get; set; }
            public string InjuredSide { get; set; }
        }

        #endregion classes
    }
}
