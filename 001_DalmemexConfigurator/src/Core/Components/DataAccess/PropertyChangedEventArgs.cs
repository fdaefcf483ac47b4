using System;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Core.Components.DataAccess
{
    /// <summary>
    /// Names the changed element of a source object by string identifier or by numeric id,
    /// together with the kind of change.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public object SourceObject { get; private set; }

        public string Identifier { get; private set; }

        public long Id { get; private set; }

        public int ChangeKind { get; private set; }

        public PropertyChangedEventArgs(object sourceObject, string identifier)
        {
            SourceObject = sourceObject;
            Identifier = identifier;
        }

        public PropertyChangedEventArgs(object sourceObject, string identifier, ChangedAction action)
            : this(sourceObject, identifier)
        {
            ChangeKind = (int)action;
        }

        public PropertyChangedEventArgs(object sourceObject, int changeKind, long id)
        {
            SourceObject = sourceObject;
            ChangeKind = changeKind;
            Id = id;
        }
    }
}
