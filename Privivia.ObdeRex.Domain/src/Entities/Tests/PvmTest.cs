/*
 * Runs one test over the units that the protocol step's template lists. Starting and stopping set
 * the test status first and then hand control to the base class. The offline import path rebuilds
 * the sensor list from the template and fills the unit and data lists before the base import runs.
 * The import reads each template unit's PreferredSensor and that sensor's Unit, which
 * CreateVirtualUnit fills by building units through reflection, so those values must be set before
 * StartImportData is called.
 */
using System;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Services;
using System.Reflection;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;

// ReSharper disable VirtualMemberCallInConstructor

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class PvmTest : TestBase
    {
        /// <summary>
        /// Private parameterless constructor, so code outside the class can only create instances
        /// through the public constructor.
        /// </summary>
        private PvmTest() { }

        public PvmTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus=true)
            : base(type, protocolStep, setInitialStatus)
        {
        }

        public override TestStartResult StartTest()
        {
            // The status becomes Started before the base start runs, so everything the base start
            // does already happens under the new status.
            ChangeTestStatus(TestStatuses.Started);

            return base.StartTest();
        }

        public override async Task Stop(bool silentStop = false)
        {
            // The status becomes Finished before the base stop is awaited.
            ChangeTestStatus(TestStatuses.Finished);
            await base.Stop(silentStop);
        }

        public void CreateVirtualUnit()
        {
            foreach (var item in ProtocolStep.Template.UnitTypes)
            {
                // Type.GetType resolves the stored full type name; a name it cannot resolve yields
                // null, and that template unit is left unchanged.
                var type = Type.GetType(item.UnitTypeFullName);
                if (type != null)
                {
                    // Only types with a public parameterless constructor can be built here; any
                    // other type is skipped.
                    var ctor = type.GetConstructor(Type.EmptyTypes);
                    if (ctor != null)
                    {
                        // Objects that are not a Unit are dropped. For a Unit, index 0 expects at
                        // least one sensor, and that first sensor becomes the preferred sensor.
                        if (ctor.Invoke(new object[] { }) is Unit unit)
                        {
                            item.PreferredUnit = unit;
                            item.PreferredSensor = unit.Sensors[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start Data Import.
        /// </summary>
        public override void StartImportData()
        {
            Offline = true;
            // Any earlier sensor list is replaced, so after import Sensors holds only the
            // template's preferred sensors.
            Sensors = new List<ISensor>(); // Fill by unit types

            foreach (var item in ProtocolStep.Template.UnitTypes)
            {
                // A TestData entry is added only for template units that have none yet, so
                // importing again does not duplicate entries.
                if (Data.Count(x => x.TemplateUnit == item) == 0)
                {
                    Data.Add(new TestData(this, item));
                }

                // Sensors and units are added without duplicates, so a sensor or unit shared by
                // several template units is stored and attached once.
                if (!Sensors.Contains(item.PreferredSensor))
                {
                    Sensors.Add(item.PreferredSensor);
                }
                if (!Units.Contains(item.PreferredSensor.Unit))
                {
                    Units.Add(item.PreferredSensor.Unit);
                }
            }

            // Every collected sensor is attached before Running is set and the base import begins.
            foreach (var sensor in Sensors)
                Attach(sensor);

            Running = true;

            base.StartImportData();
        }

        public override void StopImportData()
        {
            base.StopImportData();
        }
    }
}
