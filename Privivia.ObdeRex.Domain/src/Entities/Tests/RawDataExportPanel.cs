/*
 * Holds one unit's recorded rows for raw-data export and narrows them to the columns of the chosen
 * variable. Callers set TemplateSensor and Variable (and for EMG also EmgNormValue and
 * DataPercent), fill Data with full sensor rows whose column 0 is the timestamp, and then call
 * UpdateDataDescription. That method picks columns by the unit type id, or by the combined unit
 * type id when that id is 0, replaces the data list with the narrowed rows, and writes matching
 * column titles to DataDescription. The other lists only carry rows for callers, and Dispose
 * releases most of them.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public class RawDataExportPanel : IRawDataPanel
    {
        // save specific template units. These are input classes
        private TemplateUnit _templateUnit;

        /// <summary>
        /// Set in place of _templateUnit when the panel is given a combined unit; the
        /// TemplateSensor getter returns it only when _templateUnit is null.
        /// </summary>
        private CombinedTemplateUnit _combinedTemplateUnit;

        // all containers to export raw data
        private List<object[]> _data = new List<object[]>();

        /// <summary>
        /// Rows that callers fill and read through MrmsData; nothing in this class reshapes them.
        /// </summary>
        private List<object[]> _mrmsData = new List<object[]>();

        /// <summary>
        /// Supplies the percent column for EMG rows: row i here gives the percent for row i of
        /// Data, read from index 1.
        /// </summary>
        private List<object[]> _dataPercent = new List<object[]>();

        private List<object[]> _mrmsDataPercent = new List<object[]>();

        /// <summary>
        /// Rows that callers fill and read through FftData; this class never changes them.
        /// </summary>
        private List<object[]> _fftData = new List<object[]>();

        /// <summary>
        /// One list of rows for each raw segment; the outer list is exposed as RawSegmentsData.
        /// </summary>
        private List<List<object[]>> _rawSegmentsData = new List<List<object[]>>();

        /// <summary>
        /// Kept in ascending order of the int key; each entry pairs a string with its list of rows.
        /// </summary>
        private SortedList<int, KeyValuePair<string, List<object[]>>> _triggerDataList =
            new SortedList<int, KeyValuePair<string, List<object[]>>>();

        #region Properties

        public object Header { get; set; }

        /// <summary>
        /// with how many frames per second was produced the data
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// written in header  received from database as TestUnit DisplayName
        /// </summary>
        public string DataTitle { get; set; }

        /// <summary>
        /// data[0] = time stamp, data[1..n] = variable or data
        /// </summary>
        public List<object[]> Data => _data;

        /// <summary>
        /// data[0] = time stamp, data[1..2] = variable or data, data[3] = mrms data
        /// </summary>
        public List<object[]> MrmsData => _mrmsData;

        /// <summary>
        /// /p data with percent units
        /// </summary>
        public List<object[]> DataPercent => _dataPercent;

        /// <summary>
        /// mrms percent data
        /// </summary>
        public List<object[]> MrmsDataPercent => _mrmsDataPercent;

        /// <summary>
        /// data[0] = frequency, data[1..] = fft resutl from each unit
        /// </summary>
        public List<object[]> FftData => _fftData;

        public List<List<object[]>> RawSegmentsData => _rawSegmentsData;

        /// <summary>
        /// When both fields have been set, the single unit wins. After Dispose, both fields are
        /// null and the getter returns null.
        /// </summary>
        public ITemplateUnit TemplateSensor
        {
            get
            {
                if (_templateUnit != null)
                    return _templateUnit;

                if (_combinedTemplateUnit != null)
                    return _combinedTemplateUnit;

                return null;
            }
            set
            {
                // A value that is neither unit type, null included, changes nothing. The flags are
                // only ever set to true, so setting a combined unit after a single one leaves both
                // flags true.
                if (value is TemplateUnit templateUnit)
                {
                    _templateUnit = templateUnit;
                    SingleUnit = true;
                }

                else if (value is CombinedTemplateUnit combinedTemplateUnit)
                {
                    _combinedTemplateUnit = combinedTemplateUnit;
                    CombinedUnit = true;
                }
            }
        }

        public Variable Variable { get; set; }

        /// <summary>
        /// Only its sign matters here: a value above 0 adds the percent column to EMG output, and 0
        /// or below leaves rows with two columns.
        /// </summary>
        public float EmgNormValue { get; set; }

        public SortedList<int, KeyValuePair<string, List<object[]>>> TriggerData => _triggerDataList;

        /// <summary>
        /// if the data come from a single unit or pvmtest 
        /// </summary>
        public Boolean SingleUnit { get; private set; }

        /// <summary>
        /// if the data come from a pvmtest
        /// </summary>
        public Boolean CombinedUnit { get; private set; }

        /// <summary>
        /// Titles in column order for the rows in Data after UpdateDataDescription. It keeps its
        /// last value when a unit and variable pair has no mapping.
        /// </summary>
        public string[] DataDescription { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// depends on the selected variable the string[] DataDescription have to be changed
        /// </summary>
        public void UpdateDataDescription()
        {
            // Returns with nothing changed when no sensor is set or there are no rows. The Data ==
            // null check also covers a panel after Dispose.
            if (TemplateSensor == null || Data == null || !Data.Any())
                return;

            // A non-zero unit type id selects a single-sensor mapping; an id of 0 falls through to
            // the combined unit type id. Every branch that reshapes builds new rows of column 0
            // plus the variable's columns and assigns them to _data. After that, the original
            // column indexes no longer apply, so the method expects Data to still hold full-width
            // rows.
            if (TemplateSensor.UnitTypeMseId != 0)
            {
                switch (TemplateSensor.UnitTypeMseId)
                {
                    case 3: // best strenght unit
                        switch (Variable)
                        {
                            case Variable.Force:
                                // A row [t, a, b, c, d, 812.4, ...] becomes [t, 812.4].
                                _data = Data.ConvertAll(t => new object[] { t[0], t[5] }); // 5 is netwton
                                DataDescription = new string[] { "timestamp", "Newton" };
                                break;

                            // Displacement, Velocity, Acceleration and Power only set titles here,
                            // so the rows keep their full sensor width.
                            case Variable.Displacement:
                                DataDescription = new string[] { "timestamp", "displacement" };
                                break;

                            case Variable.Velocity:
                                DataDescription = new string[] { "timestamp", "velocity" };
                                break;

                            case Variable.Acceleration:
                                DataDescription = new string[] { "timestamp", "acceleration" };
                                break;

                            case Variable.CenterOfPressure: // cop
                                // Keeps the timestamp and columns 6 and 7 of each row.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[6], t[7] });
                                DataDescription = new string[] { "timestamp", "sway X", "sway Y" };
                                break;

                            case Variable.Power:
                                DataDescription = new string[] { "timestamp", "power" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 14: //  weightlifter vision sensor
                        // For this unit only the titles change, and the rows keep their full
                        // width.
                        if (Variable == Variable.Force)
                            DataDescription = new string[] { "timestamp", "Newton" };
                        break;

                    case 2: //  longJumpZLX56ZR sensor
                        // As above, only the titles change for Force.
                        if (Variable == Variable.Force)
                            DataDescription = new string[] { "timestamp", "Newton" };
                        break;

                    case 1: //  arm dot sensor
                        switch (Variable)
                        {
                            case Variable.Displacement:
                                // Each variable of this unit sits in its own column, 1 to 4 in the
                                // order position, velocity, force, power; a row [t, 0.31, 1.2,
                                // 540, 650] exported for Velocity becomes [t, 1.2].
                                _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                                DataDescription = new string[] { "timestamp", "position" };
                                break;

                            case Variable.Velocity:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[2] });
                                DataDescription = new string[] { "timestamp", "velocity" };
                                break;

                            case Variable.Force:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[3] });
                                DataDescription = new string[] { "timestamp", "force" };
                                break;

                            case Variable.Power:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[4] });
                                DataDescription = new string[] { "timestamp", "power" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 11: //  D12 dynamometer
                        switch (Variable)
                        {
                            case Variable.Force:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[5] });
                                DataDescription = new string[] { "timestamp", "force" };
                                break;

                            case Variable.Displacement:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[3] });
                                DataDescription = new string[] { "timestamp", "distance" };
                                break;

                            case Variable.Velocity:
                                // Velocity keeps two columns: column 1 titled as raw and column 8
                                // as the processed value.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[1], t[8] });
                                DataDescription = new string[] { "timestamp", "velocity raw", "velocity" };
                                break;

                            case Variable.ForceDyna:
                                // Column 4 is cast to float, so it must hold a boxed float; a
                                // boxed double or int throws InvalidCastException. For example,
                                // 98.0665 becomes 10.
                                _data = Data.ConvertAll(t => new object[] { t[0], ((float)t[4] / Constants.GRAVITY) });
                                DataDescription = new string[] { "timestamp", "pulling force" };
                                break;

                            case Variable.Power:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[7] });
                                DataDescription = new string[] { "timestamp", "power" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 4: //imu_all_Sensors
                        // The StepDetection property is parsed as text; a missing or unparsable
                        // value leaves stepDetection false.
                        bool.TryParse(TemplateSensor.GetProperty("StepDetection"), out var stepDetection);

                        switch (Variable)
                        {
                            case Variable.Acceleration:
                                // With step detection, columns 1 to 4 are kept, the fourth titled
                                // as the summed acceleration. Without it, columns 1 to 3 are kept
                                // together with columns 13 and 14, titled vertical and summed.
                                if (stepDetection)
                                {
                                    _data = Data.ConvertAll(t => new object[] { t[0], t[1], t[2], t[3], t[4] }); // 0 - 4
                                    DataDescription = new string[] { "timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]", "sum acceleration[m/s2]" };
                                }
                                else
                                {
                                    _data = Data.ConvertAll(t => new object[] { t[0], t[1], t[2], t[3], t[13], t[14] }); // 0, 1, 2, 3, 13, 14
                                    DataDescription = new string[] { "timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]", "vert. acceleration[m/s2]", "sum acceleration[m/s2]" };
                                }
                                break;

                            case Variable.TiltAngle:
                                // Tilt angles sit in columns 10 to 12 of this unit's rows.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[10], t[11], t[12] });
                                DataDescription = new string[] { "timestamp", "tilt x[°]", "tilt y[°]", "tilt z[°]" };
                                break;

                            case Variable.AngularVelocity:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[4], t[5], t[6] }); // 0 - 8 but only 0, 4, 5 ,6  are used
                                DataDescription = new string[] { "timestamp", "angular velocity x[°/s]", "angular velocity y[°/s]", "angular velocity z[°/s]" };
                                break;

                            case Variable.EulerAngle:
                                // Euler angles sit in columns 15 to 17 of this unit's rows.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[15], t[16], t[17] });
                                DataDescription = new string[] { "timestamp", "euler x[°]", "euler y[°]", "euler z[°]" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 248: //imu_Base_Sensor
                        switch (Variable)
                        {
                            case Variable.Acceleration:
                                // This unit's row layout differs from unit 4's: acceleration is in
                                // columns 3 to 5, angular velocity in 6 to 8 and tilt in 9 to 11.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[3], t[4], t[5] });
                                DataDescription = new string[] { "timestamp", "acceleration x[m/s2]", "acceleration y[m/s2]", "acceleration z[m/s2]" };
                                break;

                            case Variable.TiltAngle:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[9], t[10], t[11] });
                                DataDescription = new string[] { "timestamp", "tilt x[°]", "tilt y[°]", "tilt z[°]" };
                                break;

                            case Variable.AngularVelocity:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[6], t[7], t[8] });
                                DataDescription = new string[] { "timestamp", "angular velocity x[°/s]", "angular velocity y[°/s]", "angular velocity z[°/s]" };
                                break;

                            case Variable.EulerAngle:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[15], t[16], t[17] });
                                DataDescription = new string[] { "timestamp", "euler x[°]", "euler y[°]", "euler z[°]" };
                                break;

                            case Variable.Force: //pressure
                                // Force comes from column 2 of this unit's rows.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[2] });
                                DataDescription = new string[] { "timestamp", "force" };
                                break;

                            case Variable.Motor:
                                // Motor reads column 5 and Damping reads column 7, the same
                                // columns used for acceleration z and angular velocity y above.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[5] });
                                DataDescription = new string[] { "timestamp", "motor" };
                                break;

                            case Variable.Damping:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[7] });
                                DataDescription = new string[] { "timestamp", "damping" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 12: //speedDropZLX56ZR
                        switch (Variable)
                        {
                            case Variable.Force:
                                // Force and power keep their values as they are, under
                                // per-kilogram titles.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[4] });
                                DataDescription = new string[] { "timestamp", "force[N/kg]" };
                                break;

                            case Variable.Distance:
                                // Column 1 is cast to int, so it must hold a boxed int. Dividing
                                // by 1000f gives a float, so 2450 becomes 2.45, matching the metre
                                // title.
                                _data = Data.ConvertAll(t => new object[] { t[0], ((int)t[1] / 1000f) });
                                DataDescription = new string[] { "timestamp", "distance[m]" };
                                break;

                            case Variable.Velocity:
                                // Velocity keeps column 2 as the processed value and column 3 as
                                // the raw value, in that order.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[2], t[3] });
                                DataDescription = new string[] { "timestamp", "velocity[m/s]", "velocity raw" };
                                break;

                            case Variable.Power:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[5] });
                                DataDescription = new string[] { "timestamp", "power[W/kg]" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 6: //THUNDERBOLT
                        switch (Variable)
                        {
                            case Variable.Angle:
                                // This unit has only two mapped variables: angle in column 1 and
                                // angular velocity in column 2.
                                _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                                DataDescription = new string[] { "timestamp", "angle" };
                                break;

                            case Variable.AngularVelocity:
                                _data = Data.ConvertAll(t => new object[] { t[0], t[2] });
                                DataDescription = new string[] { "timestamp", "ang. velocity" };
                                break;

                            default:
                                break;
                        }
                        break;

                    case 5: //EMG
                        if (Variable == Variable.Volt)
                        {
                            // The first step keeps the timestamp and column 1.
                            _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                            var ds = new string[] { "timestamp", "µV" };

                            // When EmgNormValue is above 0, the third column copies column 1 of
                            // the same row index from _dataPercent. DataPercent must therefore
                            // hold at least as many rows as Data before this call; otherwise the
                            // loop throws.
                            if (EmgNormValue > 0)
                            {
                                // Array.Resize copies the two titles into a new three-element
                                // array, so ds then holds the timestamp, µV and % titles.
                                Array.Resize(ref ds, 3);
                                ds[2] = "%";

                                for (int i = 0; i < _data.Count; i++)
                                {
                                    _data[i] = new object[] { _data[i][0], _data[i][1], _dataPercent[i][1] };
                                }
                            }
                            DataDescription = ds;
                        }
                        break;

                    case 7:  //no labsensor
                    case 8:
                    case 9:
                    case 10:
                    case 13:
                    case 15:
                        // For any of these ids, only Variable.None is mapped: column 1 is kept
                        // under the title "edge".
                        if (Variable == Variable.None)
                        {
                            _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                            DataDescription = new string[] { "timestamp", "edge" };
                        }
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Both combined unit types map only Force, keeping column 1 under the title
                // Newton; any other id or variable leaves the rows and titles unchanged.
                switch (TemplateSensor.CombinedUnitTypeId)
                {
                    case 1: // Horizontal Jump
                        if (Variable == Variable.Force)
                        {
                            _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                            DataDescription = new string[] { "timestamp", "Newton" };
                        }
                        break;

                    case 2: // Vertical Jump
                        if (Variable == Variable.Force)
                        {
                            _data = Data.ConvertAll(t => new object[] { t[0], t[1] });
                            DataDescription = new string[] { "timestamp", "Newton" };
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion Methods

        public void Dispose()
        {
            // After this, Data, MrmsData, FftData, RawSegmentsData and TriggerData return null,
            // and TemplateSensor returns null, so a later UpdateDataDescription call returns at
            // its first check. The percent lists, the flags and the simple properties keep their
            // values.
            _data = null;
            _mrmsData = null;
            _fftData = null;
            _rawSegmentsData = null;
            _triggerDataList = null;
            _combinedTemplateUnit = null;
            _templateUnit = null;
        }
    }
}
