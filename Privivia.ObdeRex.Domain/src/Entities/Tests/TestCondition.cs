using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Qualifications;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class TestCondition : ITestCondition
    {
        #region Properties

        /// <summary>
        /// Id of test condition
        /// </summary>
        public virtual int Id { get; set; }

        /// <summary>
        /// Id of test condition
        /// </summary>
        public virtual TestConditionCode TestConditionId => (TestConditionCode)Id;

        /// <summary>
        /// Name of test
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Code of test
        /// </summary>
        public virtual string Code { get; set; }

        /// <summary>
        /// Type of test
        /// </summary>
        [Obsolete]
        public virtual ITestType TestType { get; set; }

        /// <summary>
        /// The test types
        /// </summary>
        /// <value>
        /// The test types.
        /// </value>
        public virtual IList<ITestType> TestTypes { get; protected set; }

        /// <summary>
        /// .NET identifier from the cloud.
        /// If <see cref="Guid.Empty"/>, this test template has not been synchronized.
        /// </summary>
        public virtual Guid CloudId { get; set; }

        /// <summary>
        /// Qualifications for this test condition
        /// </summary>
        public virtual IList<IQualification> Qualifications { get; set; }

        /// <summary>
        /// Hardcoded list of valid cloud enums.
        /// </summary>
        public virtual bool IsCloudReady
        {
            get
            {
                var valid = false;
                switch (TestConditionId)
                {
                    case TestConditionCode.Ct:
                    case TestConditionCode.A180:
                    case TestConditionCode.Ada:
                    case TestConditionCode.Sj:
                    case TestConditionCode.Cmj:
                    case TestConditionCode.Lj:
                    case TestConditionCode.Dj:
                    case TestConditionCode.Rj:
                    case TestConditionCode.H:
                    case TestConditionCode.Iso:
                    case TestConditionCode.Trh:
                    case TestConditionCode.Lps:
                    case TestConditionCode.Sst:
                    case TestConditionCode.Gpw:
                    case TestConditionCode.Pso:
                    case TestConditionCode.Psc:
                    case TestConditionCode.Lfv:
                    case TestConditionCode.Rus:
                    case TestConditionCode.Res:
                    case TestConditionCode.Ovr:
                        valid = true;
                        break;
                    default:
                        valid = false;
                        break;
                }

                return valid;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Copy a TestCondition for usage in a <see cref="TestData"/> object
        /// </summary>
        /// <param name="testType">Test Type</param>
        /// <returns></returns>
        public virtual ITestCondition Copy(ITestType testType = null)
        {
            //We need to create another object, so we dont pollute the original objects
            var copy = new TestCondition
            {
                Id = Id,
                Name = Name,
                Code = Code,
                Qualifications = new List<IQualification>()
            };

            foreach (var qualification in Qualifications) copy.Qualifications.Add(qualification.Copy(copy));
            return copy;
        }

        #endregion
    }
}
