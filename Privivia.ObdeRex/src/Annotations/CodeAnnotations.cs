namespace Privivia.ObdeRex.Annotations
{
    #region Code Analysis Attributes

    /// <summary>
    /// Indicates that certain parameter values are expected
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// Provides an extended documentation for the marked object<para/>
    /// usage scenario: to mark a Value object to express its impact in the referenced collection
    /// </summary>
    [System.Flags]
    public enum CollectionAccessType 
    {
        /// <summary> No access to any items (a contract) </summary>
        None = 0,
        /// <summary> Read access to already exist items</summary>
        Read = 0x0001,
        /// <summary> Modifies existing elements </summary>
        ModifyExistingContent = 0x0002,
        /// <summary> When a collection used as producer only (not modified/read) </summary>
        UpdatedContent = 0x0004 | ModifyExistingContent
    }

    /// <summary>
    /// JetBrains-specific attribute bitmask indicating how a type, method,
    /// field, or property is used in the consuming code.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default value indicates that a type, method, field, or property
        /// was not explicitly referenced in the code or if it was one member
        /// of a group of members, at least some other members were explicitly
        /// used as having present implicit use as well.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Indicates the type, method, field, or property was explicitly used
        /// somewhere in the consuming code, if only assignment was used and not access,
        /// then access flags will be used for any type, method, or property level entries as well.
        /// </summary>
        Access = 0x1,

        /// <summary>
        /// Indicates the type, method, field, or property was explicitly assigned
        /// a value somewhere in the consuming code. Does not apply to types or methods.
        /// </summary>
        Assign = 0x2,

        /// <summary>
        /// Indicates the type had an instance of it created using clearly defined
        /// instantiation calls, such as the use of a constructor using known
        /// compile-time parameter(s). It will also be assumed that any public
        /// constructor has an implicit use if the declaring type is marked for
        /// this enum value. Constructors are the only member that can be directly
        /// declared as having this implicit usage. Does not apply to methods except
        /// for constructors, fields, or properties.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 0x4,

        /// <summary>
        /// Indicates some form of implicit instantiation occurred where the exact
        /// constructor used could not be determined directly. Does not apply to
        /// methods except for constructors, fields, or properties.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 0x8
    }

    /// <summary>
    /// JetBrains-specific attribute bitmask indicating a level for which
    /// the implicit use was set on a type, method, field, or property.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default value indicates that a type, method, field, or property
        /// had implicit use set on itself only.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Indicates that this applies to a type only. It can not be directly
        /// applied to a type but will be applied to any members of the marked
        /// type and in such a case the implicit use kind shown will be equal
        /// to that of the implicit use mapped on the type.
        /// </summary>
        Itself = 0x1,

        /// <summary>
        /// Indicates that any access on any members in a marked type, including
        /// private members, should be assumed to be an explicit access in the
        /// consuming code. This keeps the salience annotations from being
        /// painted by the IDE for naming convention such as unaccessed-fields
        /// when any member in the type that is marked with this value is
        /// referenced somewhere in the consuming code.
        /// </summary>
        Members = 0x2,

        /// <summary>
        /// Indicates that both the type and all members contained within
        /// had implicit use set.
        /// </summary>
        WithMembers = Itself | Members
    }

    #endregion
}
