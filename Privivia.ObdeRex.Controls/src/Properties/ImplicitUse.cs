/*
 * Defines two flag enums whose members combine bitwise to describe how a marked code entity is
 * considered used.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Privivia.ObdeRex.Controls.Properties {
    [Flags]
    // ReSharper disable once UnusedType.Global
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ImplicitUseKindFlags {
        /// <summary>
        /// Default is 1 | 2 | 4, that is 7: access, assignment and fixed-signature instantiation
        /// together.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1, // Only entity marked with attribute considered used
        Assign = 2, // Indicates implicit assignment to a member
        InstantiatedWithFixedConstructorSignature = 4, // Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters wont be reported as such.
        InstantiatedNoFixedConstructorSignature = 8, // Indicates implicit instantiation of a type
    }

    [Flags]
    // ReSharper disable once UnusedType.Global
    public enum ImplicitUseTargetFlags {
        /// <summary>
        /// Default equals Itself (1), while WithMembers is 1 | 2, that is 3.
        /// </summary>
        Default = Itself,
        Itself = 1, // Entity marked with attribute considered used
        Members = 2, // Members of entity marked with attribute are considered used
        WithMembers = Itself | Members
    }
}
