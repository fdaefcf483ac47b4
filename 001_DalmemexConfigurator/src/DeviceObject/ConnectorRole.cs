namespace Dalmemex.Configurator.DeviceObject
{
    using Dalmemex.Configurator.Core.Components;

    /// <summary>
    /// Parent = 0 is the default, so an unset role reads as Parent.
    /// </summary>
    public enum ConnectorRole
    {
        /// <summary>
        /// Value of field Parent.
        /// </summary>
        [ReleasedEnumMember]
        Parent = 0,

        /// <summary>
        /// Value of field Child.
        /// </summary>
        [ReleasedEnumMember]
        Child = 1
    }
}
