using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using SciChart.Core.Extensions;

namespace Privivia.ObdeRex.Controls
{
    public partial class UiFilterControl : INotifyPropertyChanged
    {
        private bool _filtersApplied;
        private DateFilter _dateFilter;
        private SideFilter _sideFilter;

        public event PropertyChangedEventHandler PropertyChanged;
        public event FilterChangedEventHandler FilterChanged;

        public DateFilter DateFilter
        {
            get { return _dateFilter;}
            set { _dateFilter = value; }
        }
        public SideFilter SideFilter
        {
            get { return _sideFilter; }
            set { _sideFilter = value; }
        }
        public bool FiltersApplied
        {
            get { return _filtersApplied; }
            set { _filtersApplied = value; 
                OnPropertyChanged("FiltersApplied");
            }
        }
        public ObservableCollection<FilterBase> FiltersCollection { get; set; }

        public UiFilterControl()
        {
            InitializeComponent();

            FiltersCollection = new ObservableCollection<FilterBase>();
            _dateFilter = new DateFilter {DateFrom = null, DateTo= null};
            _sideFilter = new SideFilter();
            // The control is its own DataContext so the XAML can bind FiltersCollection and the
            // filters' dates and side directly; set last, once they exist, as they raise no change.
            DataContext = this;
        }

        public void Contract()
        {
            FiltersRadExpander.IsExpanded = false;
        }

        /// <summary>
        /// Null means the input was null or empty, or no filter is active. An empty list means
        /// filtering removed everything, or the elements are not ITestBase. Filters run in
        /// collection order, each narrowing the previous result. Once nothing is left, the
        /// remaining filters are skipped.
        /// </summary>
        public List<T> ApplyFilters<T>(List<T> sourceList)
        {
            if (sourceList == null 
                || !sourceList.Any())
                return null;
            var returnList = new List<T>();

            // Only the first element's type is checked; Cast throws if later elements are not
            // ITestBase.
            if (sourceList.First() is ITestBase)
            {
                var testList = sourceList.Cast<ITestBase>().ToList();

                if (FiltersApplied)
                {
                    foreach (var filter in FiltersCollection)
                    {
                        if (testList != null && testList.Any())
                        {
                            testList = ApplySingleFilter(testList, filter);
                        }
                    }
                }
                else
                {
                    return null;
                }
                if (testList != null)
                    returnList.AddRange(testList.Cast<T>());
            }

            return returnList;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnFilterChanged(FilterTypes ft, bool selected)
        {
            FilterChanged?.Invoke(this, new FilterChangedEventArgs
            {
                FilterType = ft,
                Selected = selected
            });
        }

        private void FilterDeselected(object sender, RoutedEventArgs e)
        {
            var ft = (FilterTypes) ((Button) sender).Tag;
            switch (ft)
            {
                case FilterTypes.Date:
                    DeselectFilter(ft);
                    break;

                case FilterTypes.Side:
                    DeselectFilter(ft);
                    break;
            }
        }

        private void FilterSelected(object sender, RoutedEventArgs e)
        {
            var ft = (FilterTypes) ((Button) sender).Tag;
            switch (ft)
            {
                case FilterTypes.Date:
                    
                    // The date filter enters the collection only when validation passes.
                    // FiltersApplied is refreshed either way, and FilterChanged fires only on
                    // success.
                    var validationResult = ValidateFilter(ft);
                    FiltersApplied = FiltersCollection.Any();
                    if (validationResult)
                        OnFilterChanged(ft,true);
                    break;

                case FilterTypes.Side:

                    FiltersCollection.Add(SideFilter);
                    FiltersApplied = FiltersCollection.Any();
                    _sideFilter.Selected = true;
                    OnFilterChanged(ft, true);
                    break;
            }
        }

        private bool ValidateFilter(FilterTypes filterType)
        {
            var returnVal = false;
            switch(filterType)
            {
                case FilterTypes.Date:
                    // Both bounds empty, or To before From, is rejected. With one bound empty, the
                    // lifted comparison yields false, so a one-sided range passes.
                    if (!_dateFilter.DateFrom.HasValue && !_dateFilter.DateTo.HasValue)
                    {
                        return false;
                    }
                    if (_dateFilter.DateTo < _dateFilter.DateFrom)
                    {
                        return false;
                    }
                    _dateFilter.Selected = true;
                    FiltersCollection.Add(_dateFilter);
                    returnVal = true;
                    break;
            }
            return returnVal;
        }

        private void DeselectFilter(FilterTypes filterType)
        {
            // Only the first filter of that type is removed.
            var foundFilterToRemove = FiltersCollection.FirstOrDefault(t => t.FilterType == filterType);
            if(foundFilterToRemove != null)
            {
                switch(filterType)
                {
                    case FilterTypes.Date:
                        FiltersCollection.Remove(foundFilterToRemove);
                        foundFilterToRemove.Selected = false;
                        break;

                    case FilterTypes.Side:
                        FiltersCollection.Remove(foundFilterToRemove);
                        foundFilterToRemove.Selected = false;
                        break;
                }
            }
            // FilterChanged fires only when a filter was actually removed.
            FiltersApplied = FiltersCollection.Any();
            if(foundFilterToRemove != null)
                OnFilterChanged(filterType, false);
        }

        /// <summary>
        /// Compares dates only, and both bounds are inclusive. From 3 May to 5 May keeps a test
        /// taken 5 May at 23:59. With both bounds null, nothing matches.
        /// </summary>
        private bool InDateRange(FilterBase filterBase, DateTime dateToCompare)
        {
            var returnVal = false;
            var dateFilter = (DateFilter) filterBase;

            if (dateFilter.DateFrom != null && dateFilter.DateTo != null)
            {
                if (dateToCompare.Date.CompareTo(dateFilter.DateFrom.ToDateTime().Date) >= 0)
                {
                    if (dateToCompare.Date.CompareTo(dateFilter.DateTo.ToDateTime().Date) <= 0)
                        returnVal = true;
                }
            }
            else if (dateFilter.DateFrom != null && dateFilter.DateTo == null)
            {
                if (dateToCompare.Date.CompareTo(dateFilter.DateFrom.ToDateTime().Date) >= 0)
                    returnVal = true;
            }
            else if (dateFilter.DateFrom == null && dateFilter.DateTo != null)
            {
                if (dateToCompare.Date.CompareTo(dateFilter.DateTo.ToDateTime().Date) <= 0)
                    returnVal = true;
            }
            
            return returnVal;
        }

        /// <summary>
        /// A test whose results are all on the filter side is kept unchanged. With mixed sides, it
        /// is kept only if some results match. In that case the test itself is narrowed via
        /// FilterResultsBySide and a DeleteTest message is published. A test without results is
        /// kept when its TestSide matches.
        /// </summary>
        private bool FilterSide(FilterBase filterBase, ITestBase test)
        {
            var returnVal = false;
            var sideFilter = (SideFilter)filterBase;

            if (test.Results.Any())
            {
                // check if the test has any results on another side than the filter side
                if (test.Results.Any(t => t.Side != sideFilter.Side))
                {
                    var filteredResults = new ObservableCollection<Domain.Interfaces.TestResults.ITestResult>(
                        test.Results.Where(t => t.Side == sideFilter.Side).ToList());
                    // if has that results filter them;
                    if (filteredResults.Any())
                    {
                        test.FilterResultsBySide(sideFilter.Side, false);
                        var msg = new MessForTestTableControl(MessageActions.DeleteTest, test);
                        IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
                        returnVal = true;
                    }
                }
                else
                {

                    returnVal = true;
                }
            }
            else
            {
                if (test.TestSide == sideFilter.Side)
                    returnVal = true;
            }
            return returnVal;
        }

        private List<T> ApplySingleFilter<T>(List<T> sourceList, FilterBase filter)
        {
            var returnList = new List<T>();

            // Non-ITestBase lists yield an empty list.
            if (sourceList.First() is ITestBase)
            {
                foreach (var test in sourceList.Cast<ITestBase>())
                {
                    switch (filter.FilterType)
                    {
                        case FilterTypes.Date:
                            if (InDateRange((DateFilter) filter, test.Taken))
                                returnList.Add((T) test);
                            break;

                        case FilterTypes.Side:
                            if (FilterSide((SideFilter) filter, test))
                                returnList.Add((T) test);
                            break;
                    }
                }
            }

            return returnList;
        }
    }
}
