using System;
using System.Linq;
using Dalmemex.Configurator.Core.Components.DataAccess;
using Dalmemex.Configurator.Core.Components;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.DeviceObject
{
    /// <summary>
    /// Event arguments for ParameterEventHandler.
    /// </summary>
    [ReleasedEventArgs]
    public class ParameterEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Legacy constructor keyed by a string identifier; prefer the long-id overload, which
        /// records the change as ChangeType.IdChange.
        /// </summary>
        [System.Obsolete("Use the other constructor.")]
        public ParameterEventArgs(object sourceObject, string stIdentifier)
            : base(sourceObject, stIdentifier)
        { }
        /// <summary>
        /// Casts ChangeType.IdChange to int so the base class records the change kind as an
        /// id-based change carrying the numeric parameter id.
        /// </summary>
        public ParameterEventArgs(object sourceObject, long identifier)
            : base(sourceObject, ((int)ChangeType.IdChange), identifier)
        { }
    }

    /// <summary>
    /// Delegate for the parameter event handler.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments.</param>
    [ReleasedDelegate]
    public delegate void ParameterEventHandler(object sender, ParameterEventArgs e);

    /// <summary>
    /// Event arguments for ParameterEventHandler.
    /// </summary>
    [ReleasedEventArgs]
    public class ParameterChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Legacy constructor keyed by a string identifier; use the overload that takes the numeric
        /// parameter id instead.
        /// </summary>
        [Obsolete("Use the other constructor.")]
        public ParameterChangedEventArgs(object sourceObject, string stIdentifier, ChangedAction action)
            : base(sourceObject, stIdentifier, action)
        { }

        /// <summary>
        /// The ChangedAction is passed to the base class as an int, so its numeric values (Add = 0,
        /// Remove = 1) become the change kind seen by listeners.
        /// </summary>
        public ParameterChangedEventArgs(object sourceObject, long identifier, ChangedAction action)
            : base(sourceObject, (int)action, identifier)
        { }
    }

    /// <summary>
    /// Delegate for the parameter event handler.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Event arguments.</param>
    [ReleasedDelegate]
    public delegate void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs e);

    /// <summary>
    ///  <description>
    /// A parameter set is a collection of parameters.
    /// Parameters can be organized only one time into different sections.
    /// The set will store all of the parameters of all sections in a linear datastructure,
    /// so there are no sections within the set itself. 
    ///</description>
    ///<remarks>By using IParameter.Section you can access the section structure of the
    /// parameters (i.e:<br></br>
    /// IParameterSet set = ...;<br></br>
    /// if( set.GetParamenter( 1 ).Section != null )<br></br>
    ///   DoSomething();<br></br>
    ///</remarks>
    ///</summary>
    [Dalmemex.Configurator.Core.Components.ReleasedInterface]
    public interface IParameterSet : IDataElementCollection
    {
        /// <summary>
        /// Gets the parameter with the given id.
        /// </summary>
        /// <param name="lParameterId">Id of the parameter.</param>
        /// <returns>The wanted parameter.</returns>
        /// <exception cref="DeviceObjectException">see table below, all exceptions see <see cref="DeviceObjectErrors"/>.<list type="bullet"><item><see cref="DeviceObjectErrors.NotFound"/> - if a parameter with the given id doesn't exist.</item></list></exception>
        IParameter GetParameter(long lParameterId);

        /// <summary>
        /// Adds a parameter to this set.
        /// </summary>
        /// <param name="lId">Immutable id within the set,</param>
        /// <param name="stName">Variable name.</param>
        /// <param name="onlineaccess">The online access right of the parameter.</param>
        /// <param name="offlineaccess">The offline access right of the parameter.</param>
        /// <param name="channeltype">The channel type to which the parameter is downloaded.</param>
        /// <param name="stType">Type name of the parameter ("string", "bool", "uint8", "uint16", "uint32", "uint64", "int8", "int16", "int32","int64", "asciixml" ).</param>
        /// <returns></returns>
        IParameter AddParameter(long lId, string stName, AccessRight onlineaccess, AccessRight offlineaccess, ChannelType channeltype, string stType);
        /// <summary>
        /// Removes a parameter from set.
        /// </summary>
        /// <param name="lId">Id of the parameter.</param>
        /// <exception cref="DeviceObjectException">see table below, all exceptions see <see cref="DeviceObjectErrors"/>.<list type="bullet"><item><see cref="DeviceObjectErrors.NotFound"/> - if a paramter with the given id doesn't exist.</item></list></exception>
        void RemoveParameter(long lId);

        /// <summary>
        /// Queries if a parameter exists within this set.
        /// </summary>
        /// <param name="lParameterId">Id of the parameter to search for.</param>
        /// <returns>True if the parameter could be found, otherwise false.</returns>
        bool Contains(long lParameterId);

        /// <summary>
        /// Raised when a parameter is added; the event arguments carry the new parameter's long id.
        /// </summary>
        event ParameterEventHandler ParameterAdded;
        /// <summary>
        /// Raised when a parameter is removed; the event arguments carry the removed parameter's
        /// long id.
        /// </summary>
        event ParameterEventHandler ParameterRemoved;
        /// <summary>
        /// Raised when a parameter changes; the arguments carry the parameter id together with the
        /// ChangedAction.
        /// </summary>
        event ParameterChangedEventHandler ParameterChanged;
    }
}
