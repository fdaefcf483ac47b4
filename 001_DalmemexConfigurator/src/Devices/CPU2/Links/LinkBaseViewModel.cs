/*
 * Base for link view models: each link reports its type, converts its configuration to and from
 * bytes against a list of data points, and carries a name whose changes are announced through
 * NameChangedEvent.
 */
namespace Dalmemex.Configurator.Devices.CPU2.Links
{
    using System;
    using System.Collections.Generic;

    using Dalmemex.Configurator.Common;
    using Dalmemex.Configurator.Devices.Common;

    public abstract class LinkBaseViewModel : CfgViewModelBase, ILink
    {
        public abstract LinkType Type { get; }

        public abstract byte[] GetBytesFromConfig(List<IDataPoint> dataPointList);

        public abstract bool SetConfigFromBytes(byte[] cfg, List<IDataPoint> dataPointList);

        public abstract void ShowSummaryInfo();

        public event EventHandler NameChangedEvent;

        private string name = string.Empty;
        public string Name
        {
            get { return name; }
            set
            {
                // The event is raised only when Set reports that the stored name changed, so
                // assigning the same name again raises nothing.
                if (Set(ref name, value))
                {
                    this.OnNameChangedEvent();
                }
            }
        }

        protected LinkBaseViewModel()
            : base()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected void OnNameChangedEvent()
        {
            var handler = this.NameChangedEvent;
            if (handler != null)
            {
                handler(this, null);
            }
        }
    }
}
