/*
 * Holds an integer reading stored through Convert.ToInt32. ResetDataCmd sends a one-byte
 * configuration of 0x00 through PutChannelConfigEvent.
 */
using System;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelFI3ViewModel
		: ChannelBaseViewModel
	{
		private int data;


		public ChannelFI3ViewModel(byte chNum) : base(chNum)
		{
		}

		public ChannelFI3ViewModel(byte chNum, DataPointCPU2 dp) : base(chNum, dp)
		{
		}

		public override object GetData()
		{
			return data;
		}

	    public override void SetData(object odata)
		{
			// A string must hold an integer; a double is rounded to the nearest integer, with
			// halves going to even.
			var idata = Convert.ToInt32(odata);
			Set(ref data, idata, "Data");
		}

		public void ResetDataCmd()
		{
			var d = new byte[]
			        	{
			        		0x00
			        	};
			PutChannelConfig(d);
		}
	}
}
