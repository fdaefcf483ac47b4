using System.Linq;
using Dalmemex.Configurator.Core.Components.DataAccess;
using Dalmemex.Configurator.Core.Components;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Represents a data element.
    /// Differs from an IParameter in that it doesn't have an ID, but the Identifier can be used as an
    /// ID, because it is unique within the set.
    /// </summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IDataElement
    {
        /// <summary>
        /// The unique identifier for this data element.
        /// This identifier is used when the set is loaded or saved.
        /// You can load/save data with this means, using the identifier to
        /// identify the data element.
        /// </summary>
        string Identifier { get; }
        /// <summary>
        /// A human readable identifier for this data element.
        /// It is not used when loading/saving data. It is just kind of the "public name" of the element.
        /// </summary>
        string VisibleName { get; }
        /// <summary>
        /// An optional description for this data element.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// The unit of this element.
        /// </summary>
        string Unit { get; }
        /// <summary>
        /// Set of flags which may be set hardware dependent. These flags should not be changed.
        /// (There are no standard flags. Hardware dependent, check the FilterFlags of the parent data element
        /// collection. Example: IEC60870.Period of an IEC60870 table can be set to zero. This is not allowed
        /// (anything below that should be belived to be zero), so there exist a flag which defines the
        /// minimum value to use.
        /// </summary>
        string[] FilterFlags { get; }
        /// <summary>
        /// Retrieves the size of this data element in bits. This should be used for elements that contain bit fields to determine the byte size.
        /// For those elements it can be rounded up to the next byte boundary. All other data elements within a fx06 file need to round to byte boundaries.
        /// <b>NOTE: the GetBitSize method can only be called after the set has been loaded from a resource.</b>
        /// </summary>
        /// <returns></returns>
        long GetBitSize();

        /// <summary>
        /// A user specific comment.
        /// </summary>
        string UserComment { get; set; }
        /// <summary>
        /// Returns true, if this element has sub elements.
        /// </summary>
        bool HasSubElements { get; }
        /// <summary>
        /// Returns true if the type of the data value has a range definition.
        /// </summary>
        bool IsRangeType { get; }
        /// <summary>
        /// Returns true if the data type is an enumeration type.
        /// </summary>
        bool IsEnumeration { get; }
        /// <summary>
        /// The collection of sub elements, or null if this element is not a container element.
        /// </summary>
        IDataElementCollection SubElements { get; }
        /// <summary>
        /// The indexer for a unique identifier.
        /// </summary>
        IDataElement this[string stIdentifier] { get; }
        /// <summary>
        /// The minimum value. May throw if IsRangeType is false.
        /// </summary>
        string MinValue { get; }
        /// <summary>
        /// The maximum value. May throw if IsRangeType is false.
        /// </summary>
        string MaxValue { get; }
        /// <summary>
        /// The default value.
        /// </summary>
        string DefaultValue { get; }
        /// <summary>
        /// The actual value.
        /// This is a wizard specific field.
        /// </summary>
        string Value { get; set; }
        /// <summary>
        /// The actual enumeration value if this is an enumeration element (IsEnumeration = true),
        /// or null if this is no enumeration element.
        /// </summary>
        IEnumerationValue EnumerationValue { get; set; }

        /// <summary>
        /// Gets a string which represents the base type (string, bool, uint8 ...)
        /// of this data element.
        /// </summary>
        string BaseType { get; }
        /// <summary>
        /// Returns one of the following type strings: "bool", "string",
        /// "uint8", "uint16", "uint32", "uint64", "int8", "int16", "int32","int64".
        /// </summary>
        string GetTypeString();

        /// <summary>
        /// Custom items attached to this element. The set is loaded from a resource, so values here
        /// belong to that element only and are not shared with siblings.
        /// </summary>
        ICustomItemList CustomItems { get; }
        /// <summary>
        /// Provides access to the IEC 61131-3 address and Variable mappings of this IDataElement
        /// </summary>
        IIoMapping IoMapping { get; }
    }
}
