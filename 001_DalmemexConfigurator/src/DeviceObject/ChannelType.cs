namespace Dalmemex.Configurator.DeviceObject
{
    using System;
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Type of a channel.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Value of field None.
        /// </summary>
        [ReleasedEnumMember]
        None = 0,

        /// <summary>
        /// Value of field Input.
        /// </summary>
        [ReleasedEnumMember]
        Input = 1,

        /// <summary>
        /// Value of field Output.
        /// </summary>
        [ReleasedEnumMember]
        Output = 2,

        /// <summary>
        /// Value of field OutputReadOnly.
        /// </summary>
        [ReleasedEnumMember]
        OutputReadOnly = 3
    }
}
