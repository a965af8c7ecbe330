/*
 * Holds one chart legend entry: the person, date, condition, side and brush, the test behind it
 * and an FvGraphSeriesId, with a shallow Copy and a Dispose that drops the test.
 */
using System;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Reports;

public class TestLegend  : IDisposable
{
    public Brush? LegendColor { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Date { get; set; }
    public string TestCondition { get; set; }
    public TestSide Side { get; set; }
    public ITestBase? Test { get; set; }
    public int FvGraphSeriesId { get; set; }

    /// <summary>
    /// The fields are assigned one by one, so the copy shares the same Brush and Test instances as
    /// the source.
    /// </summary>
    public TestLegend Copy()
    {
        return new TestLegend()
        {
            Date = Date,
            FirstName = FirstName,
            LastName = LastName,
            LegendColor = LegendColor,
            Side = Side,
            Test= Test,
            TestCondition = TestCondition,
            FvGraphSeriesId = FvGraphSeriesId
        };
    }

    /// <summary>
    /// This only nulls Test, so copies made earlier keep their own reference.
    /// </summary>
    public void Dispose()
    {
        Test = null;
    }
}
