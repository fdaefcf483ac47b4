namespace Dalmemex.Configurator.Core.Components
{
    /// <summary>
    /// Every value is explicit, from None = 0 to L = 5, so stored numbers stay stable if members
    /// are reordered or added.
    /// </summary>
    public enum DirectVariableSize
    {
        /// <summary>
        /// Value of field None.
        /// </summary>
        [ReleasedEnumMember]
        None = 0,

        /// <summary>
        /// Value of field X.
        /// </summary>
        [ReleasedEnumMember]
        X = 1,

        /// <summary>
        /// Value of field B.
        /// </summary>
        [ReleasedEnumMember]
        B = 2,

        /// <summary>
        /// Value of field W.
        /// </summary>
        [ReleasedEnumMember]
        W = 3,

        /// <summary>
        /// Value of field D.
        /// </summary>
        [ReleasedEnumMember]
        D = 4,

        /// <summary>
        /// Value of field L.
        /// </summary>
        [ReleasedEnumMember]
        L = 5
    }
}
