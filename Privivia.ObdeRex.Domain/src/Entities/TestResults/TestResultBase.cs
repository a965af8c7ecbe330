/*
 * Declares the shared result members as plain auto-properties plus a PropertyChanged event, in one
 * part of a partial class.
 */
using System;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    public partial class TestResultBase : ITestResult, IResultsSource, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TestSide Side { get; set; }
        /// <summary>
        /// SideUi is a get-only auto-property, so only a constructor can assign it; Test changes
        /// only through ChangeOwner.
        /// </summary>
        public string SideUi { get; }
        public DateTime Taken { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public float ExternalLoad { get; set; }
        public float TotalLoad { get; set; }
        public ITestBase Test { get; private set; }
        public bool IsSelected { get; set; }
        public Guid LinkId { get; set; }
        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }
        public Guid UniversalId { get; set; }

        public void Update(ITestResult testResult)
        {
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            IoC.Get<IAppDataManager>().Delete(this);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
