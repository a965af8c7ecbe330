/*
 * Names a qualification with a Guid WebId and lists the test conditions it applies to.
 */
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Interfaces.Qualifications
{
    public interface IQualification
    {
        int QualificationId { get; }
        Guid WebId { get; set; }
        string Name { get; set; }
        IList<ITestCondition> TestConditions { get; set; }

        /// <summary>
        /// Copy receives the ITestCondition that the copy is made for.
        /// </summary>
        IQualification Copy(ITestCondition testCondition);

    }
}
