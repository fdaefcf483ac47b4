/*
 * Collection contract for variable mappings, reachable by long id or by int position. Mappings can
 * be removed by id, position or instance, and AddMapping takes a variable name plus a flag for
 * creating that variable.
 */
namespace Dalmemex.Configurator.Core.Components
{
    using System.Collections;
    using Dalmemex.Configurator.Core;
    using Dalmemex.Configurator.DeviceObject;

    [ReleasedInterface]
    public interface IVariableMappingCollection : ICollection, IEnumerable
    {
        IVariableMapping GetById(long lId);

        IVariableMapping this[int nIndex] {get;}

        void Remove(long lId);

        void RemoveAt(int nIndex);

        void Remove(IVariableMapping mapping);

        IVariableMapping AddMapping(string stVariable, bool bCreateVariable);
    }
}
