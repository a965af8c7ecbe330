/*
 * Wraps one tile of recorded sensor samples and reshapes them for display. Callers fill Data with
 * raw rows, where column 0 is the timestamp in every branch, and set TemplateSensor, Variable and,
 * for EMG, EmgNormValue. They then call UpdateDataDescription, which finds the device kind and
 * replaces Data with only the columns for the chosen quantity, while DataDescription gets one
 * label per kept column. Combined devices keep one child panel per partial sensor:
 * CreatePartialRecord adds the child, AddPartialSensorData loads its rows, and the parent's update
 * then runs on each child. Dispose drops the sample lists and the template references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

/// <summary>
/// Derives from a Telerik tile view item, so each panel is a tile whose Header names the sensor;
/// the explicit interface member at the end exposes that Header as object.
/// </summary>
public class RawDataPanel : RadTileViewItem, Interfaces.Tests.IRawDataPanel
{
    public int SampleRate { get; set; }

    public string DataTitle { get; set; }

    /// <summary>
    /// Each getter returns the live backing list. UpdateDataDescription swaps _data for a new
    /// projected list, so a reference taken from Data before that call still points at the
    /// unprojected rows.
    /// </summary>
    public List<object[]> Data { get => _data; }
    public List<object[]> MrmsData { get => _mrmsData; }
    public List<object[]> DataPercent { get => _dataPercent; }
    public List<object[]> MrmsDataPercent { get => _mrmsDataPercent; }
    public List<object[]> FftData { get => _fftData; }
    public List<List<object[]>> RawSegmentsData { get => _rawSegmentsData; }

    /// <summary>
    /// Holds either a single-sensor TemplateUnit or a CombinedTemplateUnit; the getter prefers the
    /// single unit, falls back to the combined one, and returns null when neither was assigned.
    /// </summary>
    public ITemplateUnit TemplateSensor
    {
        get
        {
            if (_templateUnit != null)
            {
                return _templateUnit;
            }

            return _combinedTemplateUnit;
        }
        set
        {
            // Assigning null or any other ITemplateUnit implementation matches neither branch and
            // changes nothing. Assigning one kind does not clear the other, so once a TemplateUnit
            // is set, a later CombinedTemplateUnit is stored but the getter still returns the
            // single unit.
            if (value is TemplateUnit)
            {
                _templateUnit = (TemplateUnit)value;
                SingleUnit = true;
                // The bool is copied at assignment time, so later changes on the template unit do
                // not reach this flag.
                PartialUnit = _templateUnit.PartialUnit;
            }
            else if (value is CombinedTemplateUnit)
            {
                _combinedTemplateUnit = (CombinedTemplateUnit)value;
                // Only the CombinedUnit flag is raised here; PartialUnit keeps whatever value it
                // had before.
                CombinedUnit = true;
            }
        }
    }
    TemplateUnit _templateUnit;
    CombinedTemplateUnit _combinedTemplateUnit;

    public Variable Variable { get; set; }

    /// <summary>
    /// Any value above zero makes the EMG branch of UpdateDataDescription add a percent column
    /// taken from DataPercent; zero or a negative value leaves that column out.
    /// </summary>
    public float EmgNormValue { get; set; }

    /// <summary>
    /// All lists start empty, so Data and the other getters do not return null before Dispose.
    /// </summary>
    private List<object[]> _data = new List<object[]>();
    private List<object[]> _mrmsData = new List<object[]>();
    private List<object[]> _dataPercent = new List<object[]>();
    private List<object[]> _mrmsDataPercent = new List<object[]>();
    private List<object[]> _fftData = new List<object[]>();
    private List<List<object[]>> _rawSegmentsData = new List<List<object[]>>();

    /// <summary>
    /// SortedList keeps entries in ascending key order and its Add throws on a duplicate key; each
    /// entry pairs a name with its rows.
    /// </summary>
    private SortedList<int, KeyValuePair<string, List<object[]>>> _triggerDataList = new SortedList<int, KeyValuePair<string, List<object[]>>>();
    public SortedList<int, KeyValuePair<string, List<object[]>>> TriggerData => _triggerDataList;

    /// <summary>
    /// SingleUnit and CombinedUnit are only ever set to true, by the TemplateSensor setter, so both
    /// can end up true on the same panel.
    /// </summary>
    public bool SingleUnit { get; private set; }

    public bool CombinedUnit { get; private set; }

    public bool PartialUnit { get; private set; }

    /// <summary>
    /// Column of the raw row that is read as the force value when PartialUnit is set (MseLogger and
    /// TKK force). CreatePartialRecord does not set it, so it stays 0, the timestamp column, unless
    /// the caller assigns it on the returned panel.
    /// </summary>
    public int PartialDataIndex { get; set; }

    /// <summary>
    /// One child panel per RawPanelSensors value. CreatePartialRecord enforces that uniqueness;
    /// AddPartialSensorData looks children up by sensor, and the combined-unit branches of
    /// UpdateDataDescription walk them in insertion order.
    /// </summary>
    public List<(RawPanelSensors, RawDataPanel)> PartialSensorsDataCollection { get; private set; } = new List<(RawPanelSensors, RawDataPanel)>();

    /// <summary>
    /// Labels that run parallel to the columns left in Data after UpdateDataDescription; when no
    /// branch matches the device and variable, the previous value stays.
    /// </summary>
    public string[] DataDescription { get; set; }

    public RawDataPanel()
    {
    }

    /// <summary>
    /// Reads columns by their position in the raw device row, so it must run on freshly loaded
    /// rows. Once it has replaced Data with the projected columns, a second call would index into
    /// the shortened rows; for example, t[5] on a two-column row throws IndexOutOfRangeException.
    /// Branches that only set labels leave Data as loaded.
    /// </summary>
    public void UpdateDataDescription()
    {
        // There is nothing to label without a sensor or rows; this also covers a panel after
        // Dispose, whose Data is null.
        if (TemplateSensor == null || Data == null || !Data.Any())
        {
            return;
        }

        // Device kinds are told apart by UnitTypeMseId; the value 0 further down marks a combined
        // unit, which is then told apart by CombinedUnitTypeId.
        if (TemplateSensor.UnitTypeMseId == (int)UnitType.MseLogger)
        {
            switch (Variable)
            {
                case Variable.Force:
                    // A partial sensor of a combined MseLogger keeps its own column, chosen by
                    // PartialDataIndex; a standalone logger keeps column 5.
                    if (PartialUnit)
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[PartialDataIndex]
                        ]);
                        _data = data;
                    }
                    else
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[5]
                        ]);
                        _data = data;
                    }
                    DataDescription = ["timestamp", "Newton"];
                    break;
                // Displacement, velocity, acceleration and power only get labels here; their rows
                // keep all raw columns.
                case Variable.Displacement:
                    DataDescription = ["timestamp", "displacement"];
                    break;
                case Variable.Velocity:
                    DataDescription = ["timestamp", "velocity"];
                    break;
                case Variable.Acceleration:
                    DataDescription = ["timestamp", "acceleration"];
                    break;
                case Variable.CenterOfPressure:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[6],
                            t[7]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "sway X", "sway Y"];
                    }
                    break;
                case Variable.Power:
                    DataDescription = ["timestamp", "power"];
                    break;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.DmsLogger)
        {
            // DMS force keeps the three columns 5 to 7, each labelled Newton; any other variable
            // leaves Data and the labels unchanged.
            if (Variable == Variable.Force)
            {
                List<object[]> data = Data.ConvertAll<object[]>(t =>
                [
                    t[0],
                    t[5],
                    t[6],
                    t[7]
                ]);
                _data = data;
                DataDescription = ["timestamp", "Newton", "Newton", "Newton"];
                return;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.Edge42)
        {
            // Edge42 force data is not projected; only the labels are set.
            if (Variable == Variable.Force)
            {
                DataDescription = ["timestamp", "Newton"];
                return;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.TKK)
        {
            if (Variable == Variable.Force)
            {
                // Only a partial TKK sensor is projected; a standalone TKK keeps its rows as
                // loaded and just gets the labels.
                if (PartialUnit)
                {
                    List<object[]> data = Data.ConvertAll<object[]>(t =>
                    [
                        t[0],
                        t[PartialDataIndex]
                    ]);
                    _data = data;
                }
                DataDescription = ["timestamp", "Newton"];
                return;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.KPiMI)
        {
            // Each KPiMI quantity sits in its own raw column: 1 position, 2 velocity, 3 force and
            // 4 power.
            switch (Variable)
            {
                case Variable.Displacement:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[1]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "position"];
                    }
                    break;
                case Variable.Velocity:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[2]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "velocity"];
                    }
                    break;
                case Variable.Force:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[3]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "force"];
                    }
                    break;
                case Variable.Power:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[4]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "power"];
                    }
                    break;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.Lubico)
        {
            // Lubico velocity is the one case here that keeps two value columns, 1 and 8.
            switch (Variable)
            {
                case Variable.Force:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[5]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "force"];
                    }
                    break;
                case Variable.Displacement:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[3]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "distance"];
                    }
                    break;
                case Variable.Velocity:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[1],
                            t[8]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "velocity raw", "velocity"];
                    }
                    break;
                case Variable.ForceDyna:
                    {
                        // The unboxing cast needs column 4 to hold a boxed float; a boxed double
                        // or int throws InvalidCastException. Dividing by standard gravity,
                        // 9.80665, turns for example 98.0665 into 10.
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            (float)t[4] / Constants.GRAVITY // convert to comparable value with DMS
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "pulling force"];
                    }
                    break;
                case Variable.Power:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[7]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "power"];
                    }
                    break;
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.ArmDot)
        {
            bool stepDetection;
            // StepDetection comes from the template as a string. A missing or unparsable value
            // leaves stepDetection false, and bool.TryParse accepts true or false in any letter
            // case.
            bool.TryParse(TemplateSensor.GetProperty("StepDetection"), out stepDetection);

            switch (Variable)
            {
                case Variable.Acceleration:
                    {
                        // With step detection only columns 0 to 4 are kept, and the vertical
                        // acceleration and magnetometer columns are skipped.
                        if (stepDetection)
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[1],
                                t[2],
                                t[3],
                                t[4],
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]", "sum acceleration[m/s2]"];
                            return;
                        }
                        else
                        {
                            // Magnetometer columns 7 to 9 are added only when column 7 sums to
                            // non-zero across all rows. Each value there must be a boxed int, and
                            // Enumerable.Sum over int throws OverflowException if the total leaves
                            // the int range. Values that cancel out, such as 5 and -5, sum to 0,
                            // so the magnetometer columns are dropped.
                            if (Math.Abs(Data.Sum(t => (int)t[7])) > 0)
                            {
                                List<object[]> data = Data.ConvertAll<object[]>(t =>
                                [
                                    t[0],
                                    t[1],
                                    t[2],
                                    t[3],
                                    t[13],
                                    t[14],
                                    t[7],
                                    t[8],
                                    t[9]
                                ]);
                                _data = data;
                                DataDescription = ["timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]", "vert. acceleration[m/s2]", "sum acceleration[m/s2]",
                                                  "magnetometer x", "magnetometer y", "magnetometer z"];
                            }
                            else
                            {
                                List<object[]> data = Data.ConvertAll<object[]>(t =>
                                [
                                    t[0],
                                    t[1],
                                    t[2],
                                    t[3],
                                    t[13],
                                    t[14],
                                ]);
                                _data = data;
                                DataDescription = ["timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]", "vert. acceleration[m/s2]", "sum acceleration[m/s2]"];
                            }
                            return;
                        }
                    }
                case Variable.TiltAngle:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[10],
                            t[11],
                            t[12]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "tilt x[°]", "tilt y[°]", "tilt z[°]"];
                        return;
                    }
                case Variable.AngularVelocity:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[4],
                            t[5],
                            t[6]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "angular velocity x[°/s]", "angular velocity y[°/s]", "angular velocity z[°/s]"];
                        return;
                    }
                case Variable.EulerAngle:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[15],
                            t[16],
                            t[17]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "euler x[°]", "euler y[°]", "euler z[°]"];
                        return;
                    }
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.MoveAssist)
        {
            switch (Variable)
            {
                // MoveAssist stores the same quantities in other columns than ArmDot, e.g.
                // acceleration in 3 to 5 and tilt in 9 to 11; only the Euler angles share columns
                // 15 to 17.
                case Variable.Acceleration:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[3],
                            t[4],
                            t[5]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]"];
                        return;
                    }
                case Variable.TiltAngle:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[9],
                            t[10],
                            t[11]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "tilt x[°]", "tilt y[°]", "tilt z[°]"];
                        return;
                    }
                case Variable.AngularVelocity:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[6],
                            t[7],
                            t[8]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "angular velocity x[°/s]", "angular velocity y[°/s]", "angular velocity z[°/s]"];
                        return;
                    }
                case Variable.EulerAngle:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[15],
                            t[16],
                            t[17]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "euler x[°]", "euler y[°]", "euler z[°]"];
                        return;
                    }
                case Variable.Force:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[2]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "force"];
                        return;
                    }
                case Variable.Motor:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[5]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "motor"];
                        return;
                    }
                case Variable.Damping:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[7]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "damping"];
                        return;
                    }
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.PMC)
        {
            {
                switch (Variable)
                {
                    case Variable.Force:
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[4]
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "force[N/kg]"];
                            return;
                        }
                    case Variable.Distance:
                        {
                            // Column 1 must be a boxed int. Dividing by 1000f yields a float, so
                            // 2500 becomes 2.5, matching the metre label.
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                (int)t[1] / 1000f
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "distance[m]"];
                            return;
                        }
                    case Variable.Velocity:
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[2],
                                t[3]
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "velocity[m/s]", "velocity raw"];
                            return;
                        }
                    case Variable.Power:
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[5]
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "power[W/kg]"];
                            return;
                        }
                }
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.EFG)
        {
            switch (Variable)
            {
                case Variable.Angle:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[1]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "angle"];
                        return;
                    }
                case Variable.AngularVelocity:
                    {
                        List<object[]> data = Data.ConvertAll<object[]>(t =>
                        [
                            t[0],
                            t[2]
                        ]);
                        _data = data;
                        DataDescription = ["timestamp", "ang. velocity"];
                        return;
                    }
            }
        }
        else if (TemplateSensor.UnitTypeMseId == (int)UnitType.Emg)
        {
            // EMG rows are projected only for Variable.Volt; any other variable leaves Data and
            // the labels unchanged.
            if (Variable == Variable.Volt)
            {
                List<object[]> data = Data.ConvertAll<object[]>(t =>
                [
                    t[0],
                    t[1]
                ]);
                _data = data;
                string[] description = ["timestamp", "µV"];

                // index is the length the label array grows to next: 3 for the percent column,
                // then one more for RMS.
                int index = 3;

                // The percent column is read from DataPercent row by row, so that list must have
                // at least as many rows as Data. Each row is rebuilt as timestamp, µV, percent.
                if (EmgNormValue > 0)
                {
                    Array.Resize(ref description, index);
                    description[index - 1] = "%";
                    for (int i = 0; i < _data.Count; i++)
                    {
                        object[] partial = new object[index];
                        partial[0] = _data[i][0];
                        partial[1] = _data[i][1];
                        partial[2] = _dataPercent[i][1];
                        // Rows are replaced in place in the list built just above, so the
                        // projection and the merge end up in one list.
                        _data[i] = partial;
                    }
                    // Moves the RMS label to slot 4 only when the percent column was added. With a
                    // norm value and RMS data the labels are timestamp, µV, %, RMS; without a norm
                    // value they are timestamp, µV, RMS.
                    index++;
                }

                // Only the label is added here; the RMS values stay in MrmsData and are not merged
                // into the rows of Data.
                if ((_mrmsData).Any())
                {
                    Array.Resize(ref description, index);
                    description[index - 1] = "RMS";
                }

                DataDescription = description;
                return;
            }
        }
        else if ((TemplateSensor.UnitTypeMseId == (int)UnitType.ReactionTime ||
                  TemplateSensor.UnitTypeMseId == (int)UnitType.MRT50 ||
                  TemplateSensor.UnitTypeMseId == (int)UnitType.MRT240 ||
                  TemplateSensor.UnitTypeMseId == (int)UnitType.BAXTER))
        {
            {
                // This group of devices is handled only for Variable.None, keeping column 1
                // labelled as edge.
                if (Variable == Variable.None)
                {
                    List<object[]> data = Data.ConvertAll<object[]>(t =>
                    [
                        t[0],
                        t[1]
                    ]);
                    _data = data;
                    DataDescription = ["timestamp", "edge"];
                    return;
                }
            }
        }
        else if (TemplateSensor.UnitTypeMseId == 0)
        {
            // For a combined unit the parent keeps column 1, then each child panel runs its own
            // update on its own rows. The children therefore need their rows from
            // AddPartialSensorData before this call.
            if (TemplateSensor.CombinedUnitTypeId == (int)CombinedUnitType.X1600)
            {
                if (Variable == Variable.Force)
                {
                    List<object[]> data = Data.ConvertAll<object[]>(t =>
                    [
                        t[0],
                        t[1]
                    ]);
                    _data = data;
                    DataDescription = ["timestamp", "Newton"];

                    // A child with no rows or no template returns at the early exit of its own
                    // call, so an unloaded child is skipped without error.
                    foreach (var partial in PartialSensorsDataCollection.Select(t => t.Item2))
                    {
                        partial.UpdateDataDescription();
                    }
                    return;
                }
            }
            else if (TemplateSensor.CombinedUnitTypeId == (int)CombinedUnitType.DMSMobile)
            {
                switch (Variable)
                {
                    case Variable.Force:
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[1]
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "Newton"];

                            if (PartialSensorsDataCollection != null)
                            {
                                foreach (var partial in PartialSensorsDataCollection.Select(t => t.Item2))
                                {
                                    partial.UpdateDataDescription();
                                }
                                return;
                            }
                        }
                        break;
                    // As for MseLogger, these DMSMobile variables only get labels, and their rows
                    // keep all columns.
                    case Variable.Displacement:
                        DataDescription = ["timestamp", "displacement"];
                        break;
                    case Variable.Velocity:
                        DataDescription = ["timestamp", "velocity"];
                        break;
                    case Variable.Acceleration:
                        DataDescription = ["timestamp", "acceleration"];
                        break;
                    case Variable.CenterOfPressure:
                        {
                            List<object[]> data = Data.ConvertAll<object[]>(t =>
                            [
                                t[0],
                                t[3],
                                t[4]
                            ]);
                            _data = data;
                            DataDescription = ["timestamp", "sway X", "sway Y"];
                        }
                        break;
                    case Variable.Power:
                        DataDescription = ["timestamp", "power"];
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Releases the sample lists, trigger data, template references and tile content. Afterwards
    /// Data returns null, so UpdateDataDescription returns at once. The children are removed from
    /// the collection, which stays a usable empty list.
    /// </summary>
    public void Dispose()
    {
        _data = null;
        _mrmsData = null;
        _fftData = null;
        _rawSegmentsData = null;
        _triggerDataList = null;
        _combinedTemplateUnit = null;
        _templateUnit = null;
        Content = null;
        PartialSensorsDataCollection?.Clear();
    }

    /// <summary>
    /// Adds a child panel for a partial sensor of a combined device. Returns true with the new
    /// panel, or false with null when a child for sensorType already exists; the existing panel is
    /// not returned.
    /// </summary>
    public (bool Created, RawDataPanel data) CreatePartialRecord(RawPanelSensors sensorType, string sensorName, int sampleRate, ITemplateUnit templateUnit, Variable variable)
    {
        RawDataPanel data = null;

        // Recreates the collection if it is null, so the lookup below cannot fail.
        if (PartialSensorsDataCollection == null)
        {
            PartialSensorsDataCollection = [];
        }

        if (PartialSensorsDataCollection.All(t => t.Item1 != sensorType))
        {
            // The child gets its own TemplateSensor, so a TemplateUnit with PartialUnit set makes
            // the child project by PartialDataIndex during its own update.
            data = new RawDataPanel
            {
                TemplateSensor = templateUnit,
                SampleRate = sampleRate,
                Header = sensorName,
                Variable = variable
            };

            PartialSensorsDataCollection.Add((sensorType, data));

            return (true, data);
        }

        return (false, data);
    }

    /// <summary>
    /// Loads rows into an existing child panel; returns false and stores nothing when no child was
    /// created for sensorType first.
    /// </summary>
    public bool AddPartialSensorData(RawPanelSensors sensorType, List<object[]> data)
    {
        bool exist = false;

        if (PartialSensorsDataCollection != null)
        {
            if (PartialSensorsDataCollection.Any(t => t.Item1 == sensorType))
            {
                (RawPanelSensors, RawDataPanel) partial = PartialSensorsDataCollection.FirstOrDefault(t => t.Item1 == sensorType);

                // Clears and refills the child's current Data list in place instead of replacing
                // it, so references to that list see the new rows. The row arrays themselves are
                // shared with the caller's list.
                partial.Item2.Data.Clear();
                partial.Item2.Data.AddRange(data);

                exist = true;
            }
        }
        return exist;
    }

    #region Explicit interface implementations

    /// <summary>
    /// RadTileViewItem.Header is typed as object. This maps the interface's Header straight onto
    /// it, the same property that CreatePartialRecord fills with the sensor name.
    /// </summary>
    object Interfaces.Tests.IRawDataPanel.Header { get => Header; set => Header = value; }

    #endregion

    /// <summary>
    /// Unit type ids (UnitTypeMseId) the panel tells apart. Emg keeps the id of UnitTypesGroups; the
    /// devices this build has no unit for start at 100, so no unit of this build takes their
    /// branches.
    /// </summary>
    private enum UnitType
    {
        Emg = 5,
        MseLogger = 100, ArmDot, BAXTER, DmsLogger, EFG, Edge42, KPiMI, Lubico, MRT240, MRT50, MoveAssist, PMC,
        ReactionTime, TKK
    }

    /// <summary> Combined unit type ids beyond the force ones (1 to 3) that CombinedTemplateUnit builds. </summary>
    private enum CombinedUnitType
    {
        X1600 = 100,
        DMSMobile
    }
}
