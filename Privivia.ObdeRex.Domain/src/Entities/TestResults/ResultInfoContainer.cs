/*
 * Wraps a result or test source for display and adds raw-data availability and selection flags.
 * Both flags raise change notifications for data binding. The one source is exposed typed three
 * ways and can be swapped or released later.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    public class ResultInfoContainer : INotifyPropertyChanged, IDisposable
    {
        private bool _rawDataAvailable;

        private bool _rawDataSelected;

        private IResultsSource _dataSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool RawDataAvailable
        {
            get
            {
                return _rawDataAvailable;
            }
            set
            {
                // Notifies only on a real change, so writing the same value twice raises no event.
                if (_rawDataAvailable != value)
                {
                    _rawDataAvailable = value;
                    NotifyOnPropertyChanged();
                }
            }
        }

        public bool RawDataSelected
        {
            get
            {
                return _rawDataSelected;
            }
            set
            {
                if (_rawDataSelected != value)
                {
                    _rawDataSelected = value;
                    NotifyOnPropertyChanged();
                }
            }
        }

        public IResultsSource DataSource => _dataSource;

        /// <summary>
        /// Result and Test are casts of the same source. Whichever type the source is not yields
        /// null, and both yield null after Dispose.
        /// </summary>
        public ITestResult Result => _dataSource as ITestResult;

        public ITestBase Test => _dataSource as ITestBase;

        public ResultInfoContainer(IResultsSource dataSource)
        {
            _dataSource = dataSource;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Swaps the source without raising PropertyChanged, so bindings to DataSource, Result or
        /// Test are not told of the new object.
        /// </summary>
        public void UpdateDataSourceObject(IResultsSource source)
        {
            _dataSource = source;
        }

        public void Dispose()
        {
            _dataSource = null;
        }
    }
}
