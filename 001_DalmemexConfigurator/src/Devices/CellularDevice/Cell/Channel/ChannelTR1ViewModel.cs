/*
 * Builds on ChannelAIBaseViewModel and offers m50 and m100 as signal types. GetData and SetData
 * throw NotSupportedException, so Data cannot be read or set here.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelTR1ViewModel
		: ChannelAIBaseViewModel
	{
		#region Properties

		public override List<MeasuringRange> SignalTypeCollection
		{
			get
			{
				return new List<MeasuringRange>()	
				{
					MeasuringRange.m50,
					MeasuringRange.m100
				};
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Only this constructor exists, so DataPoint stays unset.
		/// </summary>
		public ChannelTR1ViewModel(byte chNum) : base(chNum)
		{
		}
		public override object GetData()
		{
			throw new NotSupportedException();
		}

		public override void SetData(object data)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
