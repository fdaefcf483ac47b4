/*
 * Holds the number of clones the dialog asks for, limited by its Range attribute to 1 through 237;
 * CloneCmd only returns true and CancelCmd does nothing.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.DataAnnotations;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Contracts;

namespace Dalmemex.Configurator.Devices.GW2.GW2
{
    class CloneDeviceViewModel : CfgViewModelBase
    {
        private int numOfClones = 1;

        [Range(1, 237, ErrorMessage = "Доступные значения от 1 до 237")]
        public int NumOfClones { get => numOfClones; set => Set(ref numOfClones, value); }

        public CloneDeviceViewModel()
        {
        }

        public bool CloneCmd()
        {
            return true;
        }

        public void CancelCmd() { }
    }
}
