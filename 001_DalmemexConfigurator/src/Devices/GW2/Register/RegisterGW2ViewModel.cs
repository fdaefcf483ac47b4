/*
 * Holds one register: its slave address, the gateway address the owning device assigns, a value
 * and a description. AddressStr edits Address as hex text, and AddressGWStr shows the gateway
 * address as 0x followed by four hex digits.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.DataAnnotations;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.GW2.Register
{
    public class RegisterGW2ViewModel: CfgViewModelBase
    {
        private ushort address;
        public ushort Address { get => address; set => Set(ref address, value); }

        private ushort val;
        public ushort Value { get => val; set => Set(ref val, value); }

        private ushort addressGW;
        /// <summary>
        /// AddressGWStr is computed from AddressGW, so it is notified only when the value actually
        /// changes.
        /// </summary>
        public ushort AddressGW { get => addressGW; set { if(Set(ref addressGW, value)) NotifyOfPropertyChange(() => AddressGWStr); } }

        public string AddressGWStr => string.Format("0x{0:X4}", AddressGW);
        public string AddressStr
        {            
            get => Address.ToString("X4");
            set
            {
                // Адрес в 16-ричном виде
                ushort parsedAddress;
                // HexNumber takes bare hex digits: "1A2B" gives 0x1A2B, while "0x1A2B" and values
                // above FFFF fail and throw below.
                bool parsed = UInt16.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out parsedAddress);
                if (parsed)
                    Address = parsedAddress;
                else
                   throw new System.ArgumentException("Некорректный адрес");

                // Notifies even when Address is unchanged, so text such as "1a" is shown again as
                // "001A".
                NotifyOfPropertyChange(() => AddressStr);
            }
        }

        private string description = "";
        public string Description { get => description; set => Set(ref description, value); }
    }
}
