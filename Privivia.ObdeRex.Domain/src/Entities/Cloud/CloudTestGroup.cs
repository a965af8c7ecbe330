/*
 * Static lookup table mapping each pair of test type and test condition to a cloud group Guid.
 * GetCloudId scans the shared CloudTestGroups list in order and returns the first entry matching
 * both values, or Guid.Empty when none matches. Several conditions of one test type share a Guid,
 * and condition Lps appears under both AgilityTest and LapsSprintTest with different Guids, so a
 * lookup needs both values. The ITestBase overload only reads the type and condition from the
 * test's protocol step template and passes them on.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Cloud
{
    /// <summary>
    /// Empty primary constructor; each entry is built with an object initializer that sets all
    /// three properties.
    /// </summary>
    public class CloudTestGroup()
    {
        public TypeOfTest TestType { get; set; }

        public TestConditionCode Condition { get; set; }
        /// <summary>
        /// The value GetCloudId returns for this entry's type and condition pair.
        /// </summary>
        public Guid CloudId { get; set; }

        /// <summary>
        /// Built once for the type and shared by every caller. Because it is a List, anything added
        /// or changed through it affects all later lookups.
        /// </summary>
        public static List<CloudTestGroup> CloudTestGroups { get; } =
        [
            new() { TestType = TypeOfTest.DynamicStregthTest, Condition = TestConditionCode.Con, CloudId = new Guid("95a5903f-eef7-4e14-9d23-9d561dd79320") },
            new() { TestType = TypeOfTest.DynamicStregthTest, Condition = TestConditionCode.Ecc, CloudId = new Guid("95a5903f-eef7-4e14-9d23-9d561dd79320") },
            new() { TestType = TypeOfTest.DynamicStregthTest, Condition = TestConditionCode.End, CloudId = new Guid("edd2a510-05e0-454b-84ab-321d2a114c69") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.Sj, CloudId = new Guid("8193dc02-ab5c-4377-a387-f52d8cedf82b") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.Cmj, CloudId = new Guid("8193dc02-ab5c-4377-a387-f52d8cedf82b") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.Lj, CloudId = new Guid("8193dc02-ab5c-4377-a387-f52d8cedf82b") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.Dj, CloudId = new Guid("04862a7c-bef0-4393-975e-ac1c32090778") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.Rj, CloudId = new Guid("c8a96464-8a49-4691-b958-cd728d4525ca") },
            new() { TestType = TypeOfTest.JumpTest, Condition = TestConditionCode.H, CloudId = new Guid("c8a96464-8a49-4691-b958-cd728d4525ca") },
            new() { TestType = TypeOfTest.IsometricStregthTest, Condition = TestConditionCode.Iso, CloudId = new Guid("8b5d61f1-1da1-464a-bbc3-2533e2d8e4d4") },
            new() { TestType = TypeOfTest.IsometricStregthTest, Condition = TestConditionCode.Trh, CloudId = new Guid("8b5d61f1-1da1-464a-bbc3-2533e2d8e4d4") },
            new() { TestType = TypeOfTest.SingleSprintTest, Condition = TestConditionCode.Sst, CloudId = new Guid("248aa96d-2c87-4b03-8e0d-568ac6658129") },
            new() { TestType = TypeOfTest.SingleSprintTest, Condition = TestConditionCode.Lfv, CloudId = new Guid("ffd06c5b-5e53-4ea7-b3e3-5439ae6d0625") },
            new() { TestType = TypeOfTest.SingleSprintTest, Condition = TestConditionCode.Res, CloudId = new Guid("e27ff94e-d2c6-4afc-8276-22a3a8c99d8d") },
            new() { TestType = TypeOfTest.SingleSprintTest, Condition = TestConditionCode.Ovr, CloudId = new Guid("091260a0-eff5-4030-bfb5-d229cd443f38") },
            new() { TestType = TypeOfTest.JointFlexibilityTest, Condition = TestConditionCode.Jmm, CloudId = new Guid("5c9f3cdb-739e-4d22-9f15-781c8904fe2a") },
            new() { TestType = TypeOfTest.RunningEconomyTest, Condition = TestConditionCode.Tma, CloudId = new Guid("7871c394-5853-41b9-9d9b-f8c1846724a2") },
            new() { TestType = TypeOfTest.RunningEconomyTest, Condition = TestConditionCode.Fa, CloudId = new Guid("7871c394-5853-41b9-9d9b-f8c1846724a2") },
            new() { TestType = TypeOfTest.GaitPhasesTest, Condition = TestConditionCode.Gpw, CloudId = new Guid("4935f1b7-2a98-42cf-b2a4-d595499c389c") },
            new() { TestType = TypeOfTest.PosturalSwayTest, Condition = TestConditionCode.Pso, CloudId = new Guid("26491efd-1cd8-4afb-936c-50fb3aa96473") },
            new() { TestType = TypeOfTest.PosturalSwayTest, Condition = TestConditionCode.Psc, CloudId = new Guid("26491efd-1cd8-4afb-936c-50fb3aa96473") },
            new() { TestType = TypeOfTest.RunUpSprintTest, Condition = TestConditionCode.Rus, CloudId = new Guid("fb13b7c2-d73f-4ffa-bfd0-fb0924da2254") },
            new() { TestType = TypeOfTest.AgilityTest, Condition = TestConditionCode.Shs, CloudId = new Guid("bfe32188-05a9-4dec-8eaa-347faad50137") },
            new() { TestType = TypeOfTest.AgilityTest, Condition = TestConditionCode.Ada, CloudId = new Guid("df60f351-70d7-4f84-871b-98d3a6ef3845") },
            new() { TestType = TypeOfTest.AgilityTest, Condition = TestConditionCode.A180, CloudId = new Guid("bfb7a82a-d2ad-4de9-a0f1-665dfaa62af9") },
            new() { TestType = TypeOfTest.AgilityTest, Condition = TestConditionCode.Cod, CloudId = new Guid("e4762424-165c-4310-919a-0106e4317278") },
            new() { TestType = TypeOfTest.AgilityTest, Condition = TestConditionCode.Lps, CloudId = new Guid("231a2304-8146-4409-858e-c616e6cbba1c") },
            new() { TestType = TypeOfTest.LapsSprintTest, Condition = TestConditionCode.Lps, CloudId = new Guid("c1baa77a-de32-4100-b722-719fb52994d5") },
            new() { TestType = TypeOfTest.ContactTimeTest, Condition = TestConditionCode.Ct, CloudId = new Guid("39f5ebd4-30ad-4882-a2bd-fb08b726afa9") }, 
        ];

        /// <summary>
        /// Linear search where the first match wins. A pair missing from the table, such as
        /// JumpTest with Iso, gives Guid.Empty rather than throwing.
        /// </summary>
        public static Guid GetCloudId(TypeOfTest testType, TestConditionCode condition) =>
            CloudTestGroups.FirstOrDefault(ctg => ctg.TestType == testType && ctg.Condition == condition)?.CloudId
            ?? Guid.Empty;

        /// <summary>
        /// Reads TestType.TestTypeId and Condition.TestConditionId from test.ProtocolStep.Template;
        /// a null anywhere along that chain throws NullReferenceException.
        /// </summary>
        public static Guid GetCloudId(ITestBase test) => GetCloudId(test.ProtocolStep.Template.TestType.TestTypeId,
            test.ProtocolStep.Template.Condition.TestConditionId);
    }
}
