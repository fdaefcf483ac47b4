/*
 * Holds a digital output's on/off state and three behavior codes, for power-on, failure and
 * timeout. Each code has a label table for selection lists and a *New field for the pending edit.
 * SetData and ChangeChannelStateCmd mark a user change with NeedToUpdate, while SetDataFromDevice
 * updates the shown state without that flag. ChangeCmd applies one named pending code and raises
 * ParameterChanged.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Configurator.Devices.Common;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelDOViewModel
		: ChannelBaseViewModel
	{
		#region Variables

		/// <summary>
		/// Maps a byte code to its display label; only 0 and 1 are listed, and the behavior byte
		/// itself is not checked against these keys.
		/// </summary>
		private static readonly Dictionary<byte, string> powerOnBehaviorCollection =
			new Dictionary<byte, string>
			{
				{ 0, "Отключен" },
				{ 1, "Включен" }
			};

		/// <summary>
		/// Codes 0x00 to 0x03 map to labels; the timeout table below holds the same four codes and
		/// labels.
		/// </summary>
		private static readonly Dictionary<byte, string> failBehaviorCollection =
			new Dictionary<byte, string>
			{
				{ 0x00, "Установить 0" },
				{ 0x01, "Установить 1" },
				{ 0x02, "Не изменять" },
				{ 0x03, "Инвертировать" }
			};

		private static readonly Dictionary<byte, string> timeoutBehaviorCollection =
			new Dictionary<byte, string>
			{
				{ 0x00, "Установить 0" },
				{ 0x01, "Установить 1" },
				{ 0x02, "Не изменять" },
				{ 0x03, "Инвертировать" }
			};

		private bool data;

		private byte powerOnBehavior;
		private byte powerOnBehaviorNew;

		private byte failBehavior;
		private byte failBehaviorNew;

		private byte timeoutBehavior;
		private byte timeoutBehaviorNew;

		private bool needToUpdate;

		#endregion

		#region Properties

		public Dictionary<byte, string> PowerOnBehaviorCollection
		{
			get { return powerOnBehaviorCollection; }
		}

		public byte PowerOnBehavior
		{
			get { return powerOnBehavior; }
			set
			{
				if (Set(ref powerOnBehavior, value))
				{
					PowerOnBehaviorNew = powerOnBehavior;
				}
			}
		}

		public byte PowerOnBehaviorNew
		{
			get { return powerOnBehaviorNew; }
			set { Set(ref powerOnBehaviorNew, value); }
		}

		public Dictionary<byte, string> FailBehaviorCollection
		{
			get { return failBehaviorCollection; }
		}

		public byte FailBehavior
		{
			get { return failBehavior; }
			set
			{
				if (Set(ref failBehavior, value))
				{
					FailBehaviorNew = failBehavior;
				}
			}
		}

		public byte FailBehaviorNew
		{
			get { return failBehaviorNew; }
			set { Set(ref failBehaviorNew, value); }
		}

		public Dictionary<byte, string> TimeoutBehaviorCollection
		{
			get { return timeoutBehaviorCollection; }
		}

		public byte TimeoutBehavior
		{
			get { return timeoutBehavior; }
			set
			{
				if (Set(ref timeoutBehavior, value))
				{
					TimeoutBehaviorNew = timeoutBehavior;
				}
			}
		}

		public byte TimeoutBehaviorNew
		{
			get { return timeoutBehaviorNew; }
			set { Set(ref timeoutBehaviorNew, value); }
		}

		public bool NeedToUpdate
		{
			get { return needToUpdate; }
			set { Set(ref needToUpdate, value); }
		}

		#endregion

		public ChannelDOViewModel(byte chNum)
			: base(chNum)
		{
		}

		public ChannelDOViewModel(byte chNum, DataPointCPU2 dp)
			: base(chNum, dp)
		{
		}

		public override object GetData()
		{
			return data;
		}

		public override void SetData(object odata)
		{
			// The cast unboxes, so odata must be a boxed bool; anything else, null included,
			// throws. Comparing first means writing the current state raises neither NeedToUpdate
			// nor a notification.
			if (data != (bool)odata)
			{
				data = (bool)odata;
				NeedToUpdate = true;
				NotifyOfPropertyChange(() => Data);
			}
		}

		/// <summary>
		/// Same update as SetData but without setting NeedToUpdate, so a value read from the device
		/// is not treated as a pending change.
		/// </summary>
		public void SetDataFromDevice(object odata)
		{
			if (data != (bool)odata)
			{
				data = (bool)odata;
				NotifyOfPropertyChange(() => Data);
			}
		}

		public void ChangeChannelStateCmd()
		{
			// Goes through SetData, so a toggle always changes the state and sets NeedToUpdate.
			SetData(!data);
		}

		/// <summary>
		/// Each Behavior setter copies the applied value back into its *New field. ParameterChanged
		/// is raised once for a recognised parameter; an unknown one is ignored.
		/// </summary>
		public void ChangeCmd(string parameter)
		{
			if (parameter == "FailBehaviorNew")
			{
				FailBehavior = FailBehaviorNew;
				OnParameterChanged(null);
			}
			else if (parameter == "PowerOnBehaviorNew")
			{
				PowerOnBehavior = PowerOnBehaviorNew;
				OnParameterChanged(null);
			}
			else if (parameter == "TimeoutBehaviorNew")
			{
				TimeoutBehavior = TimeoutBehaviorNew;
				OnParameterChanged(null);
			}
		}

    }
}
