/*
 * Declares a test type: its TypeOfTest id, names, the view model name used for plotting, its
 * group, and the unit types, conditions and combined unit types it allows.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface ITestType
    {
        #region Db model

        TypeOfTest TestTypeId { get; }
        string Name { get; set; }
        string TypeName { get; set; }

        /// <summary>
        /// ViewModel that is responsible for plotting - refreshing pages etc. for specified tests type
        /// </summary>
        string ViewModelName { get; set; }
        ITestTypeGroup TestTypeGroup { get; set; }
        bool System { get; set; }
        IList<IUnitType> UnitTypes { get; }
        IList<ITestCondition> TestConditions { get; }
        IList<CombinedUnitType> CombinedUnitTypes { get; }

        #endregion Db model
        /// <summary>
        /// noGroup defaults to false, so a plain call passes false.
        /// </summary>
        ITestType Copy(bool noGroup = false);
    }
}
