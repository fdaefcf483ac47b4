/*
 * Shared base for channel view models. The constructors name the channel with its zero-based
 * number plus one, so chNum 0 shows as channel 1. Data forwards to the subclass's GetData and
 * SetData. Subclasses report applied edits through ParameterChanged and send raw configuration
 * bytes through PutChannelConfigEvent, and both helpers do nothing when no handler is attached.
 */
using System;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common;


namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	public abstract class ChannelBaseViewModel : CfgViewModelBase
	{
		private DataPointCPU2 dataPoint;

		public event EventHandler ParameterChanged;
		public event PutChannelConfigEventHandler PutChannelConfigEvent;

		public byte ChannelNum { get; private set; }

		/// <summary>
		/// Channel number under the name the row template selector reads.
		/// </summary>
		public byte Id { get { return ChannelNum; } }

		/// <summary>
		/// IEC 60870 type code (IEC60870DataType) the channel is shown as; 0 is undefined.
		/// </summary>
		public byte DataType { get; set; }

		/// <summary>
		/// Bindings go through this property, so each subclass decides the stored type and how
		/// input is converted.
		/// </summary>
		public object Data
		{
			get { return GetData(); }
			set { SetData(value); }
		}

		public DataPointCPU2 DataPoint
		{
			get { return dataPoint; }
			set { Set(ref dataPoint, value); }
		}

		public ChannelBaseViewModel(byte chNum)
			: base()
		{
			Name = String.Format("Канал №{0}", chNum + 1);
			ChannelNum = chNum;
		}

		public ChannelBaseViewModel(byte chNum, DataPointCPU2 dp)
			: base()
		{
			Name = String.Format("Канал №{0}", chNum + 1);
			ChannelNum = chNum;
			dataPoint = dp;
		}
		
		/// <summary>
		/// Subclasses that do not override this throw NotSupportedException.
		/// </summary>
		public virtual byte[] GetBytesFromConfig()
		{
			throw new NotSupportedException();
		}

		public abstract object GetData();

		public abstract void SetData(object data);

		protected void OnParameterChanged(EventArgs e)
		{
			if (ParameterChanged != null)
			{
				ParameterChanged(this, e);
			}
		}

		protected void PutChannelConfig(byte[] config)
		{
			if (PutChannelConfigEvent != null)
			{
				PutChannelConfigEvent(this, new PutChannelConfigEventArgs(config));
			}
		}
	}
}
