/*
 * Holds a qualification with its test conditions and can copy it, cloning each condition and
 * optionally putting a given condition in place of the one with the same id. WebQualification is a
 * separate pair of lowercase string fields with no link to the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Interfaces.Qualifications;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Qualifications
{
    [Serializable]
    public class Qualification : IQualification
    {
        public virtual int QualificationId { get; protected set; }

        public virtual Guid WebId { get; set; }

        public virtual string Name { get; set; }

        public virtual IList<ITestCondition> TestConditions { get; set; }

        /// <summary>
        /// Creates a copy of the qualification
        /// </summary>
        /// <returns>A copy of the qualification</returns>
        public virtual IQualification Copy(ITestCondition testCondition = null)
        {
            // The copy keeps the same QualificationId and WebId, so its ids do not tell it apart
            // from the original.
            var newQualification = new Qualification
            {
                QualificationId = QualificationId,
                WebId = WebId,
                Name = Name,
                TestConditions = new List<ITestCondition>()
            };

            // When a testCondition is given, the entry whose TestConditionId matches is replaced
            // by that same instance rather than a copy, and all others are copied; a null
            // TestConditions list throws here.
            foreach (var t in TestConditions)
            {
                if (testCondition != null)
                {
                    if (t.TestConditionId != testCondition.TestConditionId)
                        newQualification.TestConditions.Add(t.Copy());
                    else
                        newQualification.TestConditions.Add(testCondition);
                }
                else
                {
                    newQualification.TestConditions.Add(t.Copy());
                }
            }

            return newQualification;
        }
    }

    public class WebQualification
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
