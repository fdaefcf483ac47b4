namespace Dalmemex.Configurator.DeviceObject
{
    using System;
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Flags: ReadWrite = 3 equals Read | Write (1 | 2), so test bits with HasFlag or a mask rather
    /// than with ==.
    /// </summary>
    [Flags]
    public enum AccessRight
    {
        /// <summary>
        /// Value of bit field None.
        /// </summary>
        [ReleasedEnumMember]
        None = 0,

        /// <summary>
        /// Value of bit field Read.
        /// </summary>
        [ReleasedEnumMember]
        Read = 1,

        /// <summary>
        /// Value of bit field Write.
        /// </summary>
        [ReleasedEnumMember]
        Write = 2,

        /// <summary>
        /// Value of bit field ReadWrite.
        /// </summary>
        [ReleasedEnumMember]
        ReadWrite = 3
    }
}
