using Privivia.ObdeRex.Domain.Entities.Common;
using System;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Attribute used to indicate that this property shall be reset according to the test type.
    /// The reference value will be set before each owner is initialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VariableReferenceAttribute : Attribute
    {
        private readonly Variable _variable;

        public VariableReferenceAttribute(Variable variable)
        {
            _variable = variable;
        }

        public Variable GetVariable() => _variable;
    }
}
