using System;
using System.Collections.Generic;
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	/// <summary>
	/// Thermocouple input channel offering only types T and J. It has no live value, so GetData and
	/// SetData throw.
	/// </summary>
	internal sealed class ChannelTCViewModel
		: ChannelAIBaseViewModel
	{
		#region Variables

		/// <summary>
		/// Both the field and this collection begin with a Cyrillic 'с'; the property names have to
		/// be typed exactly that way to bind.
		/// </summary>
		private static readonly Dictionary<byte, string> сompensationStateCollection =
			new Dictionary<byte, string>
			{
				{0, "Компенсация отключена"},
				{1, "Компенсация включена"}
			};

		private byte сompensationState;

		#endregion

		#region Properties

		public override List<MeasuringRange> SignalTypeCollection
		{
			get
			{
				return new List<MeasuringRange>()	
				{
					MeasuringRange.TypeT,
					MeasuringRange.TypeJ
				};
			}
		}

		public Dictionary<byte, string> CompensationStateCollection
		{
			get { return сompensationStateCollection; }
		}

		public byte СompensationState
		{
			get { return сompensationState; }
			set { Set(ref сompensationState, value); }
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
