using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Devices.GW2;

namespace Dalmemex.Configurator.Devices.RemoteGW2
{
    /// <summary>
    /// A GW2 gateway working as a remote I/O station of a CPU2 remote IO task; the task holds it
    /// as a data point source and writes it into the project.
    /// </summary>
    internal class RemoteGW2ViewModel : GW2ViewModel, IDataPointSource
    {
        public ObservableCollection<DataPointMy> DataPointList { get; } = new ObservableCollection<DataPointMy>();

        public List<IDataPointSource> DataPointSourceList { get; } = new List<IDataPointSource>();

        public List<IDataPoint> GetDataPointList()
        {
            return DataPointSourceList.SelectMany(source => source.GetDataPointList()).ToList();
        }

        /// <summary>
        /// The binary blob is the gateway configuration as Serialize writes it.
        /// </summary>
        public override XmlNode SerializeXml(XmlDocument document)
        {
            return SerializeDeviceXml(document);
        }
    }
}
