/*
 * Object embedded in an owner IObject that is also cloneable, comparable and archivable. It gives
 * position text, and reads content strings while updating position and length through ref
 * parameters.
 */
namespace Dalmemex.Configurator.Core.Objects
{
    using System;
    using Dalmemex.Configurator.Core.Components;

    [ReleasedInterface]
    public interface IEmbeddedObject : ICloneable, IComparable, IGenericObject, IArchivable
    {
        IObject OwnerObject { get; set; }

        string GetPositionText(long nPosition);

        string GetContentString(ref long nPosition, ref int nLength, bool bWord);
    }
}
