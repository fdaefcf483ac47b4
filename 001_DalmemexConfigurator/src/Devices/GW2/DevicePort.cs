/*
 * Wraps one gateway device together with the name of the serial port it is attached to. Address
 * edits go through NewAddress, which checks the range 1 to 238 and asks the parent whether another
 * module already has the address before writing it to the device. Serialize takes the device's own
 * record and puts the port's position in the parent's port list into byte 1.
 */
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.GW2
{
    class DevicePort: CfgViewModelBase
    {
        readonly GW2ViewModel parent;
        public IDevice Device { get; private set; }
        private byte newAddress;
        public byte NewAddress
        {
            get => newAddress;
            set
            {
                if (value < 1 || value > 238)
                {
                    throw new System.ArgumentException("Доступные значения от 1 до 238");
                }
                // Setting the device's current address again skips the duplicate lookup, which
                // would otherwise find this same device and reject the value.
                if (Device.Address != value)
                {
                    if (parent.GetDeviceByAddress(value) != null)
                    {
                        throw new System.ArgumentException("Уже имеется модуль с таким адресом");
                    }
                    Device.Address = value;
                    newAddress = value;
                    NotifyOfPropertyChange(() => NewAddress);
                }
            }
        }

        private string port;
        /// <summary>
        /// A null value is ignored and keeps the previous port; the constructor throws on a null
        /// port before it reaches this setter.
        /// </summary>
        public string Port { get => port; set { if (value == null) return; Set(ref port, value); } }

        public DevicePort(GW2ViewModel parent, IDevice device, string port)
        {
            this.parent = parent ?? throw new System.ArgumentNullException();
            Device = device ?? throw new System.ArgumentNullException();
            Port = port ?? throw new System.ArgumentNullException();
            // Starts in step with the device, so the first NewAddress write of an unchanged value
            // does nothing.
            newAddress = Device.Address;
        }
     
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Device.Dispose();
                    Device = null;
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        public byte[] Serialize()
        {
            byte[] devData = Device.Serialize();

            // If the port is not in the list, byte 1 keeps whatever the device wrote there. For
            // example, a port at index 2 gives devData[1] = 2.
            if (parent.SerialPortCollection.Contains(Port))
            {
                devData[1] = (byte)parent.SerialPortCollection.IndexOf(Port);
            }
            return devData;
        }
    }
}
