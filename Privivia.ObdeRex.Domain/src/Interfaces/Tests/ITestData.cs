/*
 * Declares one block of stored test data: the unit and test it belongs to, sample rate, side,
 * normalization values and the raw samples. A DataStructure string sits beside GetDataStructure,
 * which maps array indexes to channels, and GetDataIndex gives a unit's index. Saving goes through
 * SaveAll either alone or inside a caller's NHibernate ISession.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using NHibernate;
using System;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface ITestData
    {
        #region Db model

        int TestDataId { get; }
        ITemplateUnit TemplateUnit { get; set; }
        ITestBase Test { get; set; }
        string SensorName { get; set; }
        IUnitType UnitType { get; set; }
        int SampleRate { get; set; }
        TestSide TestSide { get; set; }
        double NormValue { get; set; }
        TestSide NormSide { get; set; }
        int Mvc { get; set; }
        /// <summary>
        /// Stored in the ObjectArrayDictionary2 type; DataCleared is a separate settable flag next
        /// to it.
        /// </summary>
        ObjectArrayDictionary2 RawData { get; set; }
        bool DataCleared { get; set; }
        int Buffer { get; set; }
        byte[] SensorId { get; }

        #endregion Db model

        #region Other

        ITemplateUnit CommonTempUnit { get; }

        /// <summary>
        /// Settable string; GetDataStructure returns (arrayIndex, channel) pairs.
        /// </summary>
        string DataStructure { get; set; }

        #endregion Other

        #region Methods

        /// <summary>
        /// Callers that are already inside an NHibernate session use the ISession overload; others
        /// use this one, whose overrideDal defaults to false.
        /// </summary>
        bool SaveAll(bool overrideDal = false);

        /// <summary>
        /// Accepts ISession to support transactions
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        bool SaveAll(ISession session);
        /// <summary>
        /// ClearData takes no arguments; DataCleared is settable on its own.
        /// </summary>
        void ClearData();
        void EnqueueValue(int timestamp, object[] data);

        void SetProperty(string key, string value);
        string GetProperty(string key);

        /// <summary>
        /// Returns a list of index sequence mapping incoming channels to outgoing raw data
        /// </summary>
        /// <returns>(arrayIndex, channel)</returns>
        List<(int arrayIndex, int channel)> GetDataStructure();

        /// <summary>
        /// Finds currently cached data index for specified template unit (sensor). Returns -1 if data for the sensor wasn't transfered
        /// </summary>
        /// <param name="templateUnit">Template Unit associated with sensor</param>
        /// <returns>0-n channel unit index, -1 when data wasn't transfered for that sensor</returns>
        int GetDataIndex(ITemplateUnit templateUnit);

        /// <summary>
        /// Returns an int sample rate.
        /// </summary>
        int GetMissingSampleRate();

        #endregion Methods
    }
}
