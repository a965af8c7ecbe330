/*
 * Collects the force-data sets of a two-sensor unit and takes the latest sample from each in turn.
 * The constructor records the template's primary units of unit type id 2. AddData registers each
 * sensor's data once, and DataUpdated then reads the newest RawData entry of the unit that
 * reported. The first call stores it as the first sample; a later call from another unit stores the
 * second sample and runs Calculate, and the call after that starts a new pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class DualForceSensorData : TestData
    {
        private readonly List<ITemplateUnit> _forceSensors;
        private readonly List<ITestData> _forceDataList;

        private DataUpdateStates _updateState;
        private object[] _firstSensorData;
        private object[] _seconSensorData;
        private ITestData _firstSensorSet;

        internal DualForceSensorData(TestBase test, CombinedTemplateUnit templateUnit)
        {
            // No single unit type applies, since the data comes from several sensors.
            UnitType = null;
            SensorName = "Dual Force Sensor";
            _forceDataList = new List<ITestData>();

            _forceSensors = new List<ITemplateUnit>();
            _forceSensors.AddRange(test.ProtocolStep.Template.UnitTypes
                .Where(t => t.IsPrimary && t.UnitTypeMseId == 2).ToList());
        }

        public void AddData(TestData data)
        {
            // A data set that is added twice is stored only once.
            if (!_forceDataList.Contains(data))
            {
                _forceDataList.Add(data);
            }
        }

        public void DataUpdated(TemplateUnit templateUnit)
        {
            // The state starts at FirstSensor and returns to it after each calculation, so the two
            // branches alternate.
            switch (_updateState)
            {
                case DataUpdateStates.FirstSensor:
                    // Needs a matching registered data set with at least one raw entry, since
                    // First and Last throw otherwise.
                    _firstSensorSet = _forceDataList.First(t => t.TemplateUnit.Id == templateUnit.TemplateUnitId);
                    _firstSensorData = _firstSensorSet.RawData.Last().Value;
                    _updateState = DataUpdateStates.SecondSensor;
                    break;
                case DataUpdateStates.SecondSensor:
                    var secondSet = _forceDataList.First(t => t.TemplateUnit.Id == templateUnit.TemplateUnitId);
                    if (secondSet == _firstSensorSet)
                    {
                        _firstSensorData = secondSet.RawData.Last().Value;
                        break;
                    }
                    _seconSensorData = secondSet.RawData.Last().Value;
                    Calculate();
                    _updateState = DataUpdateStates.FirstSensor;
                    break;
            }
        }

        private void Calculate()
        {
        }

        private enum DataUpdateStates
        {
            FirstSensor,
            SecondSensor,
            Calculate
        }
    }
}
