namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Represents one enumeration value for a IDataElement.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IEnumerationValue
    {
        /// <summary>
        /// The unique identifier for this enumeration value.
        /// This identifier is used for saving or loading. You may save or load
        /// data with this means.
        /// </summary>
        string Identifier { get; }
        /// <summary>
        /// A human readable identifier for this enumeration.
        /// It is not used for loading or saving. It is more the "public name" of this value.
        /// </summary>
        string VisibleName { get; }
        /// <summary>
        /// An optional (may be null) description for this value.
        /// </summary>
        string Description { get; }
    }
}
