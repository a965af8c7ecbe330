/*
 * Converts stored measurement data between boxed, typed values and plain floats, picking each
 * column's type from the measurement kind. GetSourceListElement turns a list of rows into one
 * float array per column and skips column 0. ConvertToDefaultTypes turns one float row back into
 * boxed values whose types match each column. Both use the same split: more than two values means
 * a multi-column kind such as Load or Joint, and two or fewer means a count kind read from a
 * single column. The two methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.TestExport
{
    /// <summary>
    /// Holds only static helpers, so no instance is ever needed.
    /// </summary>
    public class CommonCalc
    {
        /// <summary>
        /// Transposes rows into columns: for each column index from 1 to length - 1 it takes that
        /// cell from every row and converts it to float, so rows [t, a, b] and [t, c, d] give
        /// arrays [a, c] and [b, d]. Here length is the number of cells per row, and every row must
        /// hold at least that many cells or indexing throws. Each cast from object is an unboxing,
        /// which throws InvalidCastException unless the boxed value is exactly the named type, so
        /// the per-kind column types below must match how the rows were filled.
        /// </summary>
        public static List<float[]> GetSourceListElement(List<object[]> sourceList, int unitType, int length)
        {
            // Starts empty, so the single-column branch still adds an empty array when the kind
            // matches no case.
            float[] arr = new float[0];
            List<float[]> pArr = new List<float[]>();

            // More than two cells per row means a multi-column kind; two or fewer means column 0
            // plus one value, which is read from column 1 below.
            if (length > 2)
            {
                switch (unitType)
                {
                    // Load columns 1 and 2 are boxed floats and the rest are boxed doubles, which
                    // are narrowed to float after unboxing.
                    case (int)Enums.UnitTypeEnum.Load:
                        // Column 0 is never read, so the result holds length - 1 arrays.
                        for (int i = 1; i < length; i++)
                        {
                            if (i == 1 || i == 2)
                                arr = (from t in sourceList select (float)t[i]).ToArray();
                            else
                                arr = Array.ConvertAll((from t in sourceList select (double)t[i]).ToArray(), element => (float)element);
                            pArr.Add(arr);
                        }
                        break;
                    // Power columns 7 to 9 are boxed ints; every other Power column is a boxed
                    // float.
                    case (int)Enums.UnitTypeEnum.Power:
                        for (int i = 1; i < length; i++)
                        {
                            if (i >= 7 && i <= 9)
                                arr = Array.ConvertAll((from t in sourceList select (int)t[i]).ToArray(), element => (float)element);
                            else
                                arr = (from t in sourceList select (float)t[i]).ToArray();
                            pArr.Add(arr);
                        }
                        break;
                    case (int)Enums.UnitTypeEnum.Joint:
                        for (int i = 1; i < length; i++)
                        {
                            // Joint column 6 is a boxed int and columns 1, 5, 7 and 8 are boxed
                            // bytes; every other column is a boxed float.
                            if (i == 6)
                                arr = Array.ConvertAll((from t in sourceList select (int)t[i]).ToArray(), element => (float)element);
                            else if (i == 1 || i == 5|| i == 7 || i == 8)
                                arr = Array.ConvertAll((from t in sourceList select (byte)t[i]).ToArray(), element => (float)element);
                            else
                                arr = (from t in sourceList select (float)t[i]).ToArray();
                            pArr.Add(arr);
                        }
                        break;
                    case (int)Enums.UnitTypeEnum.Speed:
                        for (int i = 1; i < length; i++)
                        {
                            arr = (from t in sourceList select (float)t[i]).ToArray();
                            // An empty source list gives empty arrays, which are not added, so
                            // Speed data with no rows returns an empty list instead of empty
                            // columns.
                            if (arr.Any())
                            {
                                pArr.Add(arr);
                            }
                        }
                        break;
                    case (int)Enums.UnitTypeEnum.Distance:
                        for (int i = 1; i < length; i++)
                        {
                            arr = (from t in sourceList select (float)t[i]).ToArray();
                            // As for Speed, columns that come out empty are left out of the
                            // result.
                            if (arr.Any())
                            {
                                pArr.Add(arr);
                            }
                        }
                        break;
                    case (int)Enums.UnitTypeEnum.Force:
                        for (int i = 1; i < length; i++)
                        {
                            // Force column 1 is a boxed int; the other Force columns are boxed
                            // floats.
                            if (i == 1)
                                arr = Array.ConvertAll((from t in sourceList select (int)t[i]).ToArray(), element => (float)element);
                            else
                                arr = (from t in sourceList select (float)t[i]).ToArray();
                            pArr.Add(arr);
                        }
                        break;
                }
            }
            else
            {
                // Single-value kinds read only column 1 and always yield a one-element list.
                switch (unitType)
                {
                    case (int)Enums.UnitTypeEnum.LoadCount:
                        // LoadCount values are boxed shorts, widened to float after unboxing.
                        arr = Array.ConvertAll((from t in sourceList select (short)t[1]).ToArray(), element => (float)element);
                        break;
                    case (int)Enums.UnitTypeEnum.PowerCount:
                        arr = (from t in sourceList select (float)t[1]).ToArray();
                        break;
                    // Speed reaches this branch only when rows hold two or fewer cells, and it
                    // then reads column 1 as a boxed float.
                    case (int)Enums.UnitTypeEnum.Speed:
                        arr = (from t in sourceList select (float)t[1]).ToArray();
                        break;
                    // These four kinds store their value as a boxed byte, so every float in the
                    // result lies between 0 and 255.
                    case (int)Enums.UnitTypeEnum.JointCount:
                    case (int)Enums.UnitTypeEnum.SpeedCount:
                    case (int)Enums.UnitTypeEnum.DistanceCount:
                    case (int)Enums.UnitTypeEnum.Time:
                        arr = Array.ConvertAll((from t in sourceList select (byte)t[1]).ToArray(), element => (float)element);
                        break;
                    case (int)Enums.UnitTypeEnum.Vmax:
                        arr = (from t in sourceList select (float)t[1]).ToArray();
                        break;
                }
                // Runs for every kind in this branch, including an unmatched one, which
                // contributes the empty starting array.
                pArr.Add(arr);
            }

            return pArr;
        }

        /// <summary>
        /// Reverses the float form of a single row: each value is boxed as the type its column
        /// uses, and index 0 is always an int. For example, a Load row [1500, 12.5, 13, 25.5]
        /// becomes int 1500, float 12.5, float 13 and double 25.5. Casting a float to int truncates
        /// toward zero, so 12.9 becomes 12, and casts to byte or short expect values within that
        /// type's range. A kind that matches no case returns an empty array.
        /// </summary>
        public static object[] ConvertToDefaultTypes(List<float> sourceList, int unitType)
        {
            object[] returnArray = new object[0];
            var count = sourceList.Count;
            // Uses the same split as GetSourceListElement: more than two values selects a
            // multi-column kind, otherwise a count kind. Unlike that method, index 0 is kept here
            // rather than skipped.
            if (count > 2)
            {
                switch (unitType)
                {
                    case (int)Enums.UnitTypeEnum.Load:
                        // Values are added in index order, so position ind in the result matches
                        // index ind in the source row.
                        List<object> list = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0)
                            {
                                list.Add((int)sourceList[ind]); //time
                            }
                            else if (ind != 1 && ind != 2)
                            {
                                list.Add((double)sourceList[ind]); //load
                            }
                            else
                            {
                                list.Add(sourceList[ind]); //load left, load right is float
                            }
                        }
                        returnArray = list.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Joint:
                        List<object> list2 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0 || ind == 6) //time and radius is int
                            {
                                list2.Add((int)sourceList[ind]);
                            }
                            else if (ind == 1 || ind == 5 || ind == 7 || ind == 8) //angle, selected joint, 75% and 25% points (byte)
                            {
                                list2.Add((byte)sourceList[ind]);
                            }
                            else
                            {
                                list2.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list2.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Power:
                        List<object> list3 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //time
                            {
                                list3.Add((int)sourceList[ind]);
                            }
                            else if (ind >= 7 && ind <= 9) //EccPwrPeak, EccPwrPeakIndex, ConPwrPeakIndex
                            {
                                list3.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list3.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list3.ToArray();
                        break;
                    // Speed reaches this case only with three or more values. With fewer it falls
                    // to the count branch below, where index 0 is treated as a count.
                    case (int)Enums.UnitTypeEnum.Speed:
                        List<object> list4 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //time
                            {
                                list4.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list4.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list4.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Distance:
                        List<object> list5 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //time
                            {
                                list5.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list5.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list5.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Force:
                        List<object> list7 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //time
                            {
                                list7.Add((int)sourceList[ind]);
                            }
                            else if (ind == 1) //AmortizationTime
                            {
                                list7.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list7.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list7.ToArray();
                        break;
                    // Any other kind, including a count kind given more than two values, leaves
                    // the empty array.
                    default:
                        break;
                }
            }
            else
            {
                // For count kinds, index 0 is the count as an int, and each further value is boxed
                // as the kind's element type.
                switch (unitType)
                {
                    case (int)Enums.UnitTypeEnum.LoadCount:
                        List<object> list = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //load count
                            {
                                list.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list.Add((short)sourceList[ind]); //everething else is short
                            }
                        }
                        returnArray = list.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.PowerCount:
                        List<object> list2 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //power count
                            {
                                list2.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list2.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list2.ToArray();
                        break;
                    // Handles Speed when at most two values arrive, which matches the
                    // single-column Speed read in GetSourceListElement.
                    case (int)Enums.UnitTypeEnum.Speed:
                        List<object> list3 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //speed count
                            {
                                list3.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list3.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list3.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.DistanceCount:
                        List<object> list4 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //distance count
                            {
                                list4.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                // The byte cast truncates toward zero, so 3.7 becomes 3.
                                list4.Add((byte)sourceList[ind]); //everething else is byte
                            }
                        }
                        returnArray = list4.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Time:
                        List<object> list5 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //time count
                            {
                                list5.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list5.Add((byte)sourceList[ind]); //everething else is byte
                            }
                        }
                        returnArray = list5.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.SpeedCount:
                        List<object> list6 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //speed count
                            {
                                list6.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list6.Add((byte)sourceList[ind]); //everething else is byte
                            }
                        }
                        returnArray = list6.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.JointCount:
                        List<object> list7 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //joint count
                            {
                                list7.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list7.Add((byte)sourceList[ind]); //everething else is byte
                            }
                        }
                        returnArray = list7.ToArray();
                        break;
                    case (int)Enums.UnitTypeEnum.Vmax:
                        List<object> list8 = new List<object>();
                        for (int ind = 0; ind < count; ind++)
                        {
                            if (ind == 0) //VmaxTime
                            {
                                list8.Add((int)sourceList[ind]);
                            }
                            else
                            {
                                list8.Add(sourceList[ind]); //everething else is float
                            }
                        }
                        returnArray = list8.ToArray();
                        break;
                    // A multi-column kind given two or fewer values ends here and returns an empty
                    // array.
                    default:
                        break;
                }
            }

            return returnArray;
        }
    }
}
