/*
 * Test data for a combined template unit. It holds the owning test and the combined unit, takes
 * SensorName from the unit's name when a unit is given, and clears both references on Dispose.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

[Serializable]
public class MultiTestData : TestData
{
    public ITemplateUnit CombinedTemplateUnit { get; set; }

    protected MultiTestData()
    {
    }

    public MultiTestData(ITestBase test, ITemplateUnit combinedTemplateUnit)
    {
        Test = test;

        CombinedTemplateUnit = combinedTemplateUnit;

        if (combinedTemplateUnit != null)
        {
            SensorName = combinedTemplateUnit.Name;
        }
    }

    public override void Dispose()
    {
        Test = null;

        CombinedTemplateUnit = null;
    }
}
