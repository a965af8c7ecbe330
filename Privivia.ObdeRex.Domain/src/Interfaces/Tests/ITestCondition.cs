/*
 * Declares a test condition: a stored id, a read-only code and name, the test types it belongs to,
 * a cloud id and readiness flag, and qualifications. Copy makes a new condition.
 */
using System;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Qualifications;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface ITestCondition
    {
        #region Db model
        int Id { get; set; }
        TestConditionCode TestConditionId { get; }
        string Name { get; }
        string Code { get; }
        ITestType TestType { get; }
        IList<ITestType> TestTypes { get; }
        Guid CloudId { get; set; }
        bool IsCloudReady { get; }
        IList<IQualification> Qualifications { get; set; }
        #endregion
        /// <summary>
        /// testType defaults to null, so a call without an argument passes null.
        /// </summary>
        ITestCondition Copy(ITestType testType = null);
    }
}
