/*
 * Enums that describe code-analysis annotations: assertion conditions, how a method accesses a
 * collection, and how a member or type is used implicitly.
 */
using System;

namespace Privivia.ObdeRex.Domain.Properties;

public enum AssertionConditionType
{
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3
}

/// <summary>
/// UpdatedContent is 2 | 4 = 6, so it always includes ModifyExistingContent.
/// </summary>
[Flags]
public enum CollectionAccessType
{
    /// <summary>Method doesn't use the collection content.</summary>
    None = 0,

    /// <summary>Method only reads the collection content.</summary>
    Read = 1,

    /// <summary>Method can change the content without adding new items.</summary>
    ModifyExistingContent = 2,

    /// <summary>Method can change content.</summary>
    UpdatedContent = ModifyExistingContent | 4
}

[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// Default is 1 | 2 | 4 = 7 and leaves out InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
}

[Flags]
public enum ImplicitUseTargetFlags
{
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members
}
