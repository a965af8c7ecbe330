namespace Privivia.Services.Interfaces.Paging
{
    /// <summary>
    /// No values are set, so Eq is 0, and reordering the members changes their stored numbers.
    /// </summary>
    public enum ComparisonOperator {
        /// <summary>
        /// equal
        /// </summary>
        Eq,
        /// <summary>
        /// not equal
        /// </summary>
        Neq,
        /// <summary>
        /// greater or equal
        /// </summary>
        Ge,
        /// <summary>
        /// smaller or equal
        /// </summary>
        Le
    }
}
