/*
 * Contracts for communication tasks: IComTask gives a task's name, id, type, port lists and byte
 * or XML serialization, and IComPortRedundantable adds a B-port set beside the A-port members.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Dalmemex.Configurator.Devices.Common.ComTask
{
    public interface IComPortRedundantable
    {
        bool IsRedund { get; }
        List<ComPortBaseViewModel> AvailableComPortCollectionB { get; }
        ComPortBaseViewModel ComPortB { get; }
        void GetAvailableComPortsB();
    }

    public interface IComTask : IDisposable
    {
        string Name { get; set; }
        byte Id { get; set; }
        Dalmemex.Common.ComTaskType Type { get; }

        List<ComPortBaseViewModel> AvailableComPortCollection { get; }
        List<ComPortBaseViewModel> AvailableComPortCollectionA { get; }
        ComPortBaseViewModel ComPortA { get; }

        XmlNode SerializeXml(XmlDocument document);
        byte[] Serialize();
        /// <summary>
        /// Counterpart of Serialize: it takes the byte form back into the task.
        /// </summary>
        void Deserialize(byte[] data);
    }
}
