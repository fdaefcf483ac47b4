/*
 * Holds a digital input's boolean state and its minimum duration setting; MinimumDurationNew is
 * the pending edit that ChangeCmd applies before raising ParameterChanged.
 */
using System;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelDIViewModel
		: ChannelBaseViewModel
	{
		private bool data;

		private byte minimumDuration;
		private byte minimumDurationNew;

		#region Properties

		public byte MinimumDuration
		{
			get { return minimumDuration; }
			set
			{
				// Copying back after a change resets the pending edit to the applied value.
				if (Set(ref minimumDuration, value))
				{
					MinimumDurationNew = minimumDuration;
				}
			}
		}

		public byte MinimumDurationNew
		{
			get { return minimumDurationNew; }
			set { Set(ref minimumDurationNew, value); }
		}

		#endregion

		public ChannelDIViewModel(byte chNum)
			: base(chNum)
		{
		}

		public ChannelDIViewModel(byte chNum, DataPointCPU2 dp)
			: base(chNum, dp)
		{
		}

		public override object GetData()
		{
			return data;
		}

		public override void SetData(object odata)
		{
			// Convert.ToBoolean accepts a bool, a number (nonzero is true) and the strings "True"
			// or "False"; other text throws FormatException.
			var bdata = Convert.ToBoolean(odata);
			Set(ref data, bdata, "Data");
		}

		

		public void ChangeCmd(string parameter)
		{
			if (parameter == "MinimumDurationNew")
			{
				MinimumDuration = MinimumDurationNew;
				OnParameterChanged(null);
			}
		}
	}
}
