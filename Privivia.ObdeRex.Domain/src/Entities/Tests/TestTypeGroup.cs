using System;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class TestTypeGroup : ITestTypeGroup
    {
        #region Properties

        #region ITestTypeGroup Members

        /// <summary>
        /// Id of group
        /// </summary>
        public virtual int TestTypeGroupId { get; set; }

        /// <summary>
        /// CloudId
        /// </summary>
        public virtual Guid CloudId { get; set; }

        /// <summary>
        /// Name of group
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// TestTypes in this group
        /// </summary>
        public virtual IList<ITestType> TestTypes { get; set; }

        #endregion

        #endregion
        /// <summary>
        /// Copy a TestTypeGroup for usage in a <see cref="TestData"/>
        /// </summary>
        /// <returns></returns>
        public virtual ITestTypeGroup Copy(ITestType testType = null)
        {
            var copy = new TestTypeGroup
            {
                Name = Name,
                TestTypeGroupId = TestTypeGroupId,
                TestTypes = new List<ITestType>() //a circular reference causes a crash, we dont copy all tests                
            };

            return copy;
        }
    }
}
