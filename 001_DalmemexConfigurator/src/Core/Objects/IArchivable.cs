/*
 * Serialization contract. An object lists its value names, gets and sets each value by name, and
 * is called before serializing and after deserializing.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IArchivable
    {
        string[] SerializableValueNames { get; }

        object GetSerializableValue(string stValueName);

        void SetSerializableValue(string stValueName, object value);

        void BeforeSerialize();

        void AfterDeserialize();
    }
}
