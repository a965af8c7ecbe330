using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class TestType : ITestType
    {
        #region Properties

        #region ITestType Members

        /// <summary>
        /// Id of test type
        /// </summary>
        public virtual int Id { get; protected set; }

        /// <summary>
        /// Id of test type as <see cref="TypeOfTest"/> enum.
        /// </summary>
        public virtual TypeOfTest TestTypeId => (TypeOfTest)Id;

        /// <summary>
        /// Name of test
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Typename of test. Used for persistence in nhibernate for polymorphic tests
        /// </summary>
        public virtual string TypeName { get; set; }

        /// <summary>
        /// Viewmodel name of test.
        /// </summary>
        public virtual string ViewModelName { get; set; }

        /// <summary>
        /// Gets the test type group.
        /// </summary>
        /// <value>
        /// The test type group.
        /// </value>
        public virtual ITestTypeGroup TestTypeGroup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this system test. Omni Pass etc.
        /// </summary>
        /// <value>
        ///   <c>true</c> if system; otherwise, <c>false</c>.
        /// </value>
        public virtual bool System { get; set; }

        /// <summary>
        /// UnitTypes for this test type. This describes what sensors are possbile to attach to this test
        /// </summary>
        public virtual IList<IUnitType> UnitTypes { get; protected set; } = new List<IUnitType>();

        /// <summary>
        /// Defines which conditions this test type are meant to be performed in, CT, aforward, sj, cmj etc
        /// </summary>        
        public virtual IList<ITestCondition> TestConditions { get; protected set; } = new List<ITestCondition>();

        /// <summary>
        /// Combined unit types that are in the template.
        /// </summary>
        public virtual IList<CombinedUnitType> CombinedUnitTypes { get; protected set; } = new List<CombinedUnitType>();

        #endregion

        #endregion
        /// <summary>
        /// Copies the specified test type.
        /// </summary>
        /// <param name="noGroup">make a copy of group, only used internal</param>
        /// <returns>
        /// ITestType
        /// </returns>
        public virtual ITestType Copy(bool noGroup = false)
        {
            var testType = new TestType
            {
                Id = Id,
                Name = Name,
                TypeName = TypeName,
                ViewModelName = ViewModelName,
                System = this.System,
                UnitTypes = UnitTypes.ToList(), 
                TestConditions = new List<ITestCondition>(),
                CombinedUnitTypes = CombinedUnitTypes.ToList(),
                TestTypeGroup = TestTypeGroup.Copy()
            };

            if (!noGroup)
                testType.TestTypeGroup = TestTypeGroup.Copy(testType);

            return testType;
        }
    }
}
