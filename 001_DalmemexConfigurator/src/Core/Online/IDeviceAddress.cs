/*
 * Contract for a device address that is cloneable, comparable and archivable. It can be set from a
 * string or validated against one, reports a length, and tests equality and whether it is the
 * ancestor of another address.
 */
namespace Dalmemex.Configurator.Core.Online
{
    using System;
    using Dalmemex.Configurator.Core.Components;
    using Dalmemex.Configurator.Core.Objects;

    [ReleasedInterface]
    public interface IDeviceAddress : ICloneable, IComparable, IGenericObject, IArchivable
    {
        int Length { get; }

        void SetAddress(string stAddress);

        bool IsValidAddress(string stAddress);

        string ToString();

        bool IsAncestorOf(IDeviceAddress address);

        bool Equals(IDeviceAddress address);
    }
}
