/*
 * Builds on ChannelAIBaseViewModel. It offers TypeT and TypeJ as signal types, plus a compensation
 * byte with a label table for 0 and 1. GetData and SetData throw NotSupportedException, so reading
 * or writing Data on this channel throws. Only the one-argument constructor exists, so no
 * DataPoint is set when the object is built.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelTCViewModel
		: ChannelAIBaseViewModel
	{
		#region Variables

		private static readonly Dictionary<byte, string> compensationStateCollection =
			new Dictionary<byte, string>
			{
				{0, "Компенсация отключена"},
				{1, "Компенсация включена"}
			};

		private byte compensationState;

		#endregion

		#region Properties

		public override List<MeasuringRange> SignalTypeCollection
		{
			get
			{
				// Builds a new list on each get, so a caller can change it without affecting other
				// readers.
				return new List<MeasuringRange>()	
				{
					MeasuringRange.TypeT,
					MeasuringRange.TypeJ
				};
			}
		}

		public Dictionary<byte, string> CompensationStateCollection
		{
			get { return compensationStateCollection; }
		}

		/// <summary>
		/// Not tied to the label keys; any byte value is stored.
		/// </summary>
		public byte CompensationState
		{
			get { return compensationState; }
			set { Set(ref compensationState, value); }
		}

		#endregion



		#region Methods

		public ChannelTCViewModel(byte chNum) : base(chNum)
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
