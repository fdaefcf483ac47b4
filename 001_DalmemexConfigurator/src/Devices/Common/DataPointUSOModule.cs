/*
 * Fixes DataSourceType at 0 for USO module data points and passes their data type on to the base.
 */
using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.Common
{
    public abstract class DataPointUSOModule : DataPoint
    {
        public override DataSourceType DataSourceType => 0;

        protected DataPointUSOModule(byte dataType) : base(dataType)
        {
        }
    }
}
