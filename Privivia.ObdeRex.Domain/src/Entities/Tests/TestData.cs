/*
 * Holds one sensor's recorded samples for a test, along with its settings and a ';'-separated
 * property string. Samples live in RawData, which is decoded from the stored bytes on first read
 * and cached after that. Decoding tries a legacy binary dictionary first, then a newer binary
 * form, then a stream reader, then Ceras. SaveAll writes the cached collection back to bytes with
 * Ceras before persisting, so changes to RawData reach storage only through SaveAll. DataStructure
 * maps template unit ids to start timestamps, and GetDataStructure and GetDataIndex read it.
 */
using Caliburn.Micro;
using Castle.Core.Logging;
using Ceras;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class TestData : ITestData, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Emty constructor for nhibernate
        /// </summary>
        public TestData()
        {
        }

      

        /// <summary>
        /// templateUnit must be a TemplateUnit, because its UnitType is read through an as-cast and
        /// any other implementation gives a null reference there.
        /// </summary>
        public TestData(ITestBase test, ITemplateUnit templateUnit)
        {
            Test = test;
            TemplateUnit = templateUnit;
            UnitType = (templateUnit as TemplateUnit).UnitType;
            SensorName = templateUnit.Name;
            DataGaps = new List<int[]>();
        }

        #endregion

        /// <summary>
        /// Properties is stored as key=value pairs joined by ';', for example "a=1;b=2", and
        /// SetProperty and GetProperty both rely on these two characters.
        /// </summary>
        private const char KeySeparator = ';';
        private const char ValueSeparator = '=';

        #region Fields

        /// <summary>
        /// Backing value for Buffer; its setter clamps negatives, so this is never below zero.
        /// </summary>
        private int _buffer;
        public int TestDataId { get; private set; }

        /// <summary>
        /// Filled only while RawData decodes the older ObjectArrayDictionary format, before its
        /// entries are copied into _collection.
        /// </summary>
        private ObjectArrayDictionary _collectionLegacy = new ObjectArrayDictionary();

        /// <summary>
        /// Decoded sample cache; it is null until RawData is first read or set, and it is the only
        /// thing SaveAll serializes.
        /// </summary>
        private ObjectArrayDictionary2 _collection;

        #endregion

        #region Properties

        public ITemplateUnit TemplateUnit { get; set; }
        public ITestBase Test { get; set; }
        public string SensorName { get; set; }
        public IUnitType UnitType { get; set; }
        public int SampleRate { get; set; }
        public TestSide TestSide { get; set; }
        public double NormValue { get; set; }
        public TestSide NormSide { get; set; }
        public int Mvc { get; set; }

        /// <summary>
        /// Serialized samples: SaveAll overwrites them with the Ceras form of _collection, and
        /// RawData decodes them when no collection is cached.
        /// </summary>
        private byte[] dataCollection
        {
            get;
            set;
        }
        /// <summary>
        /// Decoding runs only while _collection is null, and once it yields a collection later
        /// reads return that same object. If every format fails, null is returned and the next read
        /// tries again.
        /// </summary>
        public ObjectArrayDictionary2 RawData
        {
            get
            {
                if (_collection == null)
                {
                    // Null or empty bytes mean nothing was stored, so a new, extendable collection
                    // is created instead.
                    if (dataCollection != null && dataCollection.Length != 0)
                    {
                        var formatter = new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        formatter.Binder = new RawDataTypeConvertor();
                        var stream = new MemoryStream(dataCollection);

                        CerasSerializer serializer = new CerasSerializer();

                        { // try old format
                            var errorInOldFormat = false;

                            try
                            {
                                // The as-cast gives null when some other type deserializes without
                                // error, which also sends control on to the newer formats below.
                                _collectionLegacy = formatter.Deserialize(stream) as ObjectArrayDictionary;
                            }
                            catch (Exception x)
                            {
                                var exceptionType = x.GetType().FullName;
                                errorInOldFormat = true;
                            }
                            if (!errorInOldFormat && _collectionLegacy != null )
                            {
                                // convert from to new format
                                _collection = new ObjectArrayDictionary2();
                                if (_collectionLegacy != null)
                                {
                                    _collection.CanExtend = true;
                                }

                                // Each legacy entry becomes an int sample number mapped to a
                                // copied array. The array's first element, a boxed UInt32
                                // timestamp, is replaced by its int value, and the other values
                                // are kept as they are.
                                foreach (var kvp in _collectionLegacy)
                                {
                                    var sampleNumber = (int)kvp.Key;
                                    var timeStampInt = (UInt32)kvp.Value[0];


                                    var values = new object[kvp.Value.Length];
                                    Array.Copy(kvp.Value, values, kvp.Value.Length);
                                    values[0] = (int) timeStampInt;

                                    _collection.Add(sampleNumber, values);
                                }
                            }
                            else
                            {
                                // try new format
                                errorInOldFormat = false;// set the statu to previous state, as the old is incorrect version
                                // The failed legacy read has moved the stream position, so the
                                // stream must be rewound before each new attempt.
                                stream.Seek(0, SeekOrigin.Begin);
                                try
                                {
                                    _collection = formatter.Deserialize(stream) as ObjectArrayDictionary2;
                                }
                                catch (Exception x)
                                {
                                    var exceptionType = x.GetType().FullName;
                                    errorInOldFormat = true;
                               }
                                try
                                {
                                    if (errorInOldFormat)
                                    {
                                        errorInOldFormat = false;
                                        stream.Seek(0, SeekOrigin.Begin);
                                        // Third attempt, reached only when the binary formatter
                                        // threw: the dictionary reads itself from the rewound
                                        // stream.
                                        _collection = ObjectArrayDictionary2.ReadFromStream(stream);
                                    }
                                }
                                catch (Exception e)
                                {
                                    errorInOldFormat = true;
                                }

                                try
                                {
                                    if (errorInOldFormat || _collection == null)
                                    {
                                        // The last attempt reads the byte array itself with Ceras,
                                        // the format SaveAll writes, so data saved by this class
                                        // is read here once the earlier attempts have produced no
                                        // collection.
                                        _collection = serializer.Deserialize<ObjectArrayDictionary2>(dataCollection);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // A Ceras failure is only logged, and _collection stays null.
                                    var logger = IoC.Get<ILogger>();
                                    logger.Warn("No data to deserialize");
                                }

                                if (_collection != null)
                                {
                                    _collection.CanExtend = true;
                                }

                            }
                        }
                       
                        // Every decoded collection leaves here with CanExtend switched on.
                        if (_collection != null)
                        {
                            _collection.CanExtend = true;
                        }

                    }
                    else
                    {
                        _collection = new ObjectArrayDictionary2()
                        {
                            CanExtend = true
                        };
                    }
                }

                return _collection;
               

            }
            // Replaces the cache only; the stored bytes change at the next SaveAll.
            set { _collection = value; }
        }
        /// <summary>
        /// Set by ClearData after it empties RawData.
        /// </summary>
        public bool DataCleared { get; set; }

        public string Properties { get; set; }
        /// <summary>
        /// Comma-separated entries of the form templateUnitId_startTimestamp, parsed by
        /// GetDataStructure.
        /// </summary>
        public string DataStructure { get; set; }

        /// <summary>
        /// The two-argument constructor starts this as an empty list; the parameterless one leaves
        /// it null.
        /// </summary>
        public List<int[]> DataGaps { get; set; }

        /// <summary>
        /// The number of samples to delete from <see cref="RawData"/> before persisting.
        /// </summary>
        public int Buffer { get => _buffer; set { _buffer = Math.Max(0, value); } }

        /// <summary>
        /// The id of the unit's preferred sensor as bytes, lowest byte first.
        /// </summary>
        public byte[] SensorId => BitConverter.GetBytes(TemplateUnit?.PreferredSensor?.SensorId ?? 0);

        /// <summary>
        /// Caches one live sample in RawData under its timestamp; samples arrive from pool threads,
        /// so the collection is made (on the first sample) and written under the lock the tests read
        /// it under.
        /// </summary>
        public void EnqueueValue(int timestamp, object[] data)
        {
            lock (TestBase._myLock)
            {
                RawData[timestamp] = data;
            }
        }

        /// <summary>
        /// Use to get the most accurate version of the test unit.
        /// </summary>
        public ITemplateUnit CommonTempUnit => this is MultiTestData ? ((MultiTestData)this).CombinedTemplateUnit : TemplateUnit;

        #endregion

       /// <summary>
       /// Save all data
       /// </summary>
       /// <param name="overrideDal"></param>
       /// <returns>a value indicating whether the operation was successful</returns>
        public bool SaveAll(bool overrideDal = false)
        {
            // Serializes only when the samples were decoded or assigned; otherwise dataCollection
            // keeps the bytes it was loaded with, so an entity whose samples were never touched is
            // saved with the same bytes.
            if (_collection != null)
            {
                CerasSerializer serializer = new CerasSerializer();
                dataCollection =  serializer.Serialize(_collection);
            }

            // With overrideDal, the emergency save runs only when Test is a TestBase, and true is
            // returned either way; otherwise the result of the app data manager's Persist is
            // returned.
            if (overrideDal)
            {
                if ((this.Test as TestBase) is TestBase)
                {
                    NHibernateHelper.EmergencySave(this);
                }

                return true;
            }
            return IoC.Get<IAppDataManager>().Persist(this);
        }

        /// <summary>
        /// Saves the data for the test.
        /// </summary>
        /// <param name="session"></param>
        /// <returns>indicating whether the operation was successful</returns>
        public bool SaveAll(ISession session)
        {
            // A null session returns false before anything is serialized.
            if (session is null)
            {
                return false;
            }
            if (_collection != null)
            {
                CerasSerializer serializer = new CerasSerializer();
                dataCollection = serializer.Serialize(_collection);
            }
            try
            {
                // The using declaration disposes the transaction when the try block ends, and any
                // error from SaveOrUpdate or Commit is logged and reported as false.
                using var transaction = session.BeginTransaction();    
                
                session.SaveOrUpdate(this);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                IoC.Get<ILogger>().Error("Error occurred while saving test data.", ex);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Clears raw data.
        /// </summary>
        public void ClearData()
        {
            // Goes through RawData, so stored bytes are decoded first, and the cleared collection
            // replaces them at the next SaveAll.
            RawData.Clear();
            DataCleared = true;
        }

        /// <summary>
        /// Sets a test property (test dll)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetProperty(string key, string value)
        {
            string sep;
            string ass;

            sep = KeySeparator.ToString(CultureInfo.InvariantCulture);
            ass = ValueSeparator.ToString(CultureInfo.InvariantCulture);

            // The first pair gets no leading ';', so an empty Properties becomes "key=value"
            // rather than ";key=value".
            if (string.IsNullOrEmpty(Properties))
            {
                Properties = string.Empty;
                sep = string.Empty;
            }

            // When FindKeyPosition returns -1 the pair is appended. Otherwise only the text
            // between the next '=' and the next ';', or the string end, is replaced, so the other
            // pairs keep their order.
            var start = Entities.Template.Template.FindKeyPosition(Properties, KeySeparator, key);
            if (start == -1)
            {
                Properties += string.Format("{0}{1}{2}{3}", sep, key, ass, value);
            }
            else
            {
                var valueStart = Properties.IndexOf(ass, start, StringComparison.CurrentCulture) + 1;
                var valueEnd = Properties.IndexOf(sep, start, StringComparison.CurrentCulture);
                if (valueEnd == -1)
                    valueEnd = Properties.Length;

                Properties = Properties.Remove(valueStart, valueEnd - valueStart);
                Properties = Properties.Insert(valueStart, value);
            }
        }

        /// <summary>
        /// Gets a test property.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetProperty(string key)
        {
            // Keys compare case-insensitively and the first match wins. Pairs without '=' are
            // skipped, and a value holding '=' is cut at it, so "k=a=b" yields "a". A missing key
            // gives an empty string.
            if (string.IsNullOrEmpty(Properties))
                return "";

            var values = from kvp in Properties.Split(KeySeparator)
                         let pair = kvp.Split(ValueSeparator)
                         where pair.Length > 1 && pair[0].ToLower() == key.ToLower()
                         select pair;

            foreach (var pair in values)
                return pair[1];

            return string.Empty;
        }

        /// <summary>
        /// Finds the gaps in the <see cref="RawData"/> generated by phases.
        /// </summary>
        /// <param name="rangeList">
        /// Ranges up to this point so the rest of the logic does not need to be updated
        /// </param>
        public void FindDataGaps(List<int[]> rangeList)
        {
        }

        /// <summary>
        /// Gets the <see cref="TestData.DataStructure"/> property from a <see cref="TestData"/>
        /// and splits the values for ease of use
        /// </summary>
        /// <returns></returns>
        public List<(int, int)> GetDataStructure()
        {
            // Each non-empty entry must contain '_', and a part that fails to parse becomes 0. The
            // list is sorted by start timestamp and null is returned when there are no entries, so
            // "7_300,3_100" gives [(3,100),(7,300)].
            var dataStructureList = new List<(int, int)>();
            if (DataStructure != null)
            {
                var dataStructureSplit = DataStructure.Split(",");
                foreach (var str in dataStructureSplit)
                {
                    if (str.IsNullOrEmpty()) continue;
                    var tmp = str.Split("_");

                    int tuId;
                    _ = int.TryParse(tmp[0], out tuId);
                    int startTimestamp;
                    _ = int.TryParse(tmp[1], out startTimestamp);
                    dataStructureList.Add((tuId, startTimestamp));
                }
            }

            if (dataStructureList.Any())
            {
                dataStructureList = dataStructureList.OrderBy(t => t.Item2).ToList();
            }

            return dataStructureList.Count == 0 ? null : dataStructureList;
        }

        /// <summary>
        /// Returns the start timestamp paired with the unit's TemplateUnitId. It returns -1 when
        /// DataStructure is null or empty, when the unit is not a TemplateUnit, or when no entry
        /// matches. With "3_100,7_300" and unit id 7 the result is 300.
        /// </summary>
        public int GetDataIndex(ITemplateUnit templateUnit)
        {
            var index = -1;
            if (DataStructure == null || !DataStructure.Any())
                return index;

            var refList = GetDataStructure();

            if (templateUnit is not TemplateUnit tu)
                return index;

            if (refList != null && refList.Any(ds => ds.Item1 == tu.TemplateUnitId))
            {
                index = refList.First(ds => ds.Item1 == tu.TemplateUnitId).Item2;
            }

            return index;
        }

        /// <summary>
        /// Gets the missing sample rate.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="RawDataException">Thrown if the sample rate cannot be found in either the meta data or in the raw data.</exception>
        public int GetMissingSampleRate()
        {
            // A stored non-zero SampleRate is returned as is.
            var sampleRate = SampleRate;

            // Sample rate might not have been set when the data was saved, so we calculate it ourselves from the raw data if possible
            if (sampleRate == 0)
            {
                // Otherwise the larger of the sensor unit's RecordingSampleRate and a rate worked
                // out from sample timestamps is used, and 0 results when neither is available.
                var rateFromBiosignal = 0;
                var rateFromTime = 0;
                if (TemplateUnit != null && TemplateUnit.PreferredSensor != null && TemplateUnit.PreferredSensor.Unit != null)
                {
                    rateFromBiosignal = TemplateUnit.PreferredSensor.Unit.RecordingSampleRate;
                }

                // Needs more than two samples and takes the first value of the first two entries
                // as timestamps. With integer division, timestamps 0 and 4 give 1000 / 4 = 250,
                // and a gap of 3 gives 333.
                if (RawData.Any() && RawData.Count > 2)
                {
                    var values = RawData.ToList();
                    var t1 = Convert.ToInt32(values[1].Value[0], CultureInfo.InvariantCulture);
                    var t0 = Convert.ToInt32(values[0].Value[0], CultureInfo.InvariantCulture);
                    rateFromTime = 1000 / (t1 - t0);
                }

                sampleRate = rateFromTime > rateFromBiosignal ? rateFromTime : rateFromBiosignal;
            }

            return sampleRate;
        }

        /// <summary>
        /// Only drops the references to the test, the unit and the unit type; samples and stored
        /// bytes stay in place.
        /// </summary>
        public virtual void Dispose()
        {
            Test = null;
            TemplateUnit = null;
            UnitType = null;
        }
    }
}
