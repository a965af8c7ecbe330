/*
 * Declares a group of test types with an id, a cloud id, a name and its types; Copy takes an
 * optional test type.
 */
using System;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface ITestTypeGroup
    {
        int TestTypeGroupId { get; set; }
        Guid CloudId { get; set; }
        string Name { get; set; }
        IList<ITestType> TestTypes { get; set; }
        ITestTypeGroup Copy(ITestType testType = null);
    }
}
