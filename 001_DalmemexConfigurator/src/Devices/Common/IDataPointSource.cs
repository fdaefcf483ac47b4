/*
 * A source of data points that can nest further sources through DataPointSourceList, so sources
 * can form a tree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalmemex.Configurator.Devices.Common
{
    public interface IDataPointSource 
    {
        List<IDataPoint> GetDataPointList();

        ObservableCollection<DataPointMy> DataPointList
        {
            get;
        }

        List<IDataPointSource> DataPointSourceList
        {
            get;
        }
    }
}
