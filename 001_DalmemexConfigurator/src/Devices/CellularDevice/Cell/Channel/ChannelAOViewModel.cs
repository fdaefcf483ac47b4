/*
 * Backs an analog output channel. Data holds a float read as a percentage of the range, and each
 * accepted change sets NeedToUpdate and recomputes AbsoluteValue from the first row of the range
 * table for SignalType. An edit made in SignalTypeNew takes effect only when ChangeCmd applies it
 * and raises ParameterChanged. StartCalibration opens a three-page modal wizard bound to this
 * object. Offset steps go out through CalibrateOffsetEvent and gain steps through
 * CalibrateGainEvent, in the order Start0, Finish0, Start100, Finish100, and Stop is sent after
 * any failed step and again when the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Win32;
using Dalmemex.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;


namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
	internal sealed class ChannelAOViewModel
		: ChannelBaseViewModel, ICalibratable
	{
		/// <summary>
		/// Wizard page names in step order; the zero-based page index selects the current one, and
		/// the count of 3 is TotalPage.
		/// </summary>
		private readonly static List<string> sourcePages =
			new List<string>
				{
					"CalibrationOffset",
					"CalibrationGain",
					"CalibrationFinish"
				};
		
		private float data;

		/// <summary>
		/// Applied signal type; signalTypeNew holds the editor's pending choice until ChangeCmd
		/// copies it over.
		/// </summary>
		private MeasuringRange signalType = MeasuringRange.m0_5;
		private MeasuringRange signalTypeNew = MeasuringRange.m0_5;

		private bool needToUpdate;

		private float absoluteValue;
		private float newData;

		private int offset;
		private int gain;

		private byte clbType;
		private double set_signal_value;

		/// <summary>
		/// Zero-based wizard step; Page reports it one-based, and the wizard methods change this
		/// field directly.
		/// </summary>
		private int page;

		private string sourcePage = sourcePages[0];
		private float recValue;

		/// <summary>
		/// SetValue writes this into Data and then adds 100, so successive calls give 100, 200,
		/// 300; as a ushort it wraps, so after 65500 the next value is 64.
		/// </summary>
		private ushort stepValue = 100;

		public event CalibrateEventHandler CalibrateOffsetEvent;
		public event CalibrateEventHandler CalibrateGainEvent;

		public List<MeasuringRange> SignalTypeCollection
		{
			get
			{
				return new List<MeasuringRange>
					{
						MeasuringRange.m0_5,
						MeasuringRange.m4_20,
						MeasuringRange.m20_4,
					};
			}
		}

		public MeasuringRange SignalType
		{
			get { return signalType; }
			set
			{
				// Set returns true only on a real change, so applying the same type leaves the
				// pending value as it is.
				if (Set(ref signalType, value))
				{
					SignalTypeNew = signalType;
				}
			}
		}

		public MeasuringRange SignalTypeNew
		{
			get { return signalTypeNew; }
			set { Set(ref signalTypeNew, value); }
		}

		public bool NeedToUpdate
		{
			get { return needToUpdate; }
			set { Set(ref needToUpdate, value); }
		}

		public float AbsoluteValue
		{
			get { return absoluteValue; }
			private set { Set(ref absoluteValue, value); }
		}

		public float NewData
		{
			get { return newData; }
			set { Set(ref newData, value); }
		}

		[Range(-500, 500, ErrorMessage = "Доступные значения от -500 до 500")]
		public int Offset
		{
			get { return offset; }
			set { Set(ref offset, value); }
		}

		[Range(32268, 33268, ErrorMessage = "Доступные значения от 32268 до 33268")]
		public int Gain
		{
			get { return gain; }
			set { Set(ref gain, value); }
		}

		public byte ClbType
		{
			get { return clbType; }
			set { Set(ref clbType, value); }
		}

		public double SetSignalValue
		{
			get { return set_signal_value; }
			set { Set(ref set_signal_value, value); }
		}

		public int Page
		{
			// One-based for display, e.g. step index 0 shows as page 1 of 3.
			get { return page + 1; }
			set
			{
				if(Set(ref page, value))
					NotifyOfPropertyChange(() => CanNextPage);
			}
		}

		public int TotalPage
		{
			get { return sourcePages.Count; }
		}

		public string SourcePage
		{
			get { return sourcePage; }
			set { Set(ref sourcePage, value); }
		}

		public bool CanNextPage
		{
			// True on steps 0 and 1; on step 2, the last page, NextPage only sends the
			// notification.
			get { return page < sourcePages.Count - 1; }
		}

		public ChannelAOViewModel(byte chNum)
			: base(chNum)
		{
		}

		public ChannelAOViewModel(byte chNum, DataPointCPU2 dp)
			: base(chNum, dp)
		{
		}

		public override object GetData()
		{
			return data;
		}

		/// <summary>
		/// The value is parsed after turning ',' into '.', so "12.5" and "12,5" both give 12.5
		/// under any culture. Input that fails to parse or equals the current value is ignored and
		/// does not raise NeedToUpdate.
		/// </summary>
		public override void SetData(object odata)
		{
			float fdata = 0;
			// odata is turned into text first, so a boxed number such as a ushort or float works
			// as well as a string; a null odata throws on ToString.
			if (float.TryParse(odata.ToString().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fdata))
			{
				if (data != fdata)
				{
					// The explicit name raises change notification for the base class Data
					// property, which reads this field through GetData.
					Set(ref data, fdata, "Data");
					NeedToUpdate = true;
					AbsoluteValueCalc();
				}
			}
		}

		/// <summary>
		/// Maps Data linearly onto the range: with min 4 and max 20 from GetRange, Data 50 gives
		/// (20 − 4) / 100 × 50 + 4 = 12. It uses the current SignalType, so changing the type does
		/// not recompute until Data changes again.
		/// </summary>
		private void AbsoluteValueCalc()
		{
			NotifyOfPropertyChange(() => Data);
			float[,] range = MeasuringRangeHelper.GetRange(SignalType);
			float min = range[0, 0];
			float max = range[0, 1];
			// Reads back through GetData, which returns the float just stored.
			var d = Convert.ToSingle(Data);
			AbsoluteValue = (float)((max - min) / 100d * d) + min;
		}

		public void SetNewValueCmd()
		{
			// Goes through SetData, so the number is turned into text and parsed again, and a
			// value equal to the current one is ignored.
			Data = NewData;
		}

		public void ChangeCmd(string parameter)
		{
			// Only the signal type parameter is handled; any other name does nothing.
			// ParameterChanged is raised with null args.
			if (parameter == "SignalTypeNew")
			{
				SignalType = SignalTypeNew;
				OnParameterChanged(null);
			}
		}

		public void SetValue()
		{
			Data = stepValue;
			stepValue += 100;
		}

		public float RecValue
		{
			get { return recValue; }
			set { Set(ref recValue, value); }
		}

		public void StartCalibration()
		{
			// If the start step fails, Stop is sent and no dialog opens.
			if (!StartCalibration0())
			{
				MessageBox.Show("Ошибка начала калибровки 0", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Error);
				CalibrationStop();
				return;
			}

			RecValue = 0;
			// Set on the field so that every run starts on the first page; Page and CanNextPage
			// are not notified here.
			page = 0;
			SourcePage = sourcePages[page];

			dynamic settings = new ExpandoObject();
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			settings.Title = "Калибровка канала";
			settings.ResizeMode = ResizeMode.NoResize;
			settings.SizeToContent = SizeToContent.WidthAndHeight;
			settings.ShowInTaskbar = false;
			settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			// ShowDialog blocks until the wizard closes, with this instance as its view model and
			// "CalibrationWizard" as the view context.
			IWindowManager windowManager = ShellBootstrapper.Container.GetInstance<IWindowManager>();
			bool? dialogResult = windowManager.ShowDialog(this, "CalibrationWizard", settings);

			// Sent whatever the dialog result, so closing the wizard on any page ends the
			// calibration session.
			CalibrationStop();
		}

       

		public void CloseWizard()
		{
			// Closes the dialog with a true result; ShowDialog in StartCalibration then returns
			// and CalibrationStop runs.
			TryCloseAsync(true);
		}

		/// <summary>
		/// Each calibration helper builds a CalibrationAction, raises its event and returns the
		/// bool a handler left in e.Result; steps at 0 use the offset event, steps at 100 the gain
		/// event.
		/// </summary>
		private bool StartCalibration0()
		{
			CalibrateEventArgs e =
				new CalibrateEventArgs(
					new CalibrationAction(CalibrationType.Start0));
			if (CalibrateOffsetEvent != null)
			{
				CalibrateOffsetEvent(this, e);
			}
			return ((bool)e.Result);
		}

		private bool FinishCalibration0()
		{
			CalibrateEventArgs e =
				new CalibrateEventArgs(
					new CalibrationAction(
						CalibrationType.Finish0));
			if (CalibrateOffsetEvent != null)
			{
				CalibrateOffsetEvent(this, e);
			}
			return ((bool)e.Result);
		}

		private bool StartCalibration100()
		{
			CalibrateEventArgs e =
				new CalibrateEventArgs(
					new CalibrationAction(CalibrationType.Start100));
			if (CalibrateGainEvent != null)
			{
				CalibrateGainEvent(this, e);
			}
			return ((bool)e.Result);
		}

		private bool FinishCalibration100()
		{
			CalibrateEventArgs e =
				new CalibrateEventArgs(
					new CalibrationAction(CalibrationType.Finish100));
			if (CalibrateGainEvent != null)
			{
				CalibrateGainEvent(this, e);
			}
			return (bool)e.Result;
		}

		/// <summary>
		/// Stop goes out on the offset event, even during the gain step.
		/// </summary>
		private bool CalibrationStop()
		{
			CalibrateEventArgs e =
				new CalibrateEventArgs(
					new CalibrationAction(CalibrationType.Stop));
			if (CalibrateOffsetEvent != null)
			{
				CalibrateOffsetEvent(this, e);
			}
			return ((bool)e.Result);
		}

		/// <summary>
		/// Step 0 finishes the offset step and starts the gain step; step 1 finishes the gain step.
		/// The page advances only after these succeed; on failure an error is shown, Stop is sent
		/// and the page stays where it is.
		/// </summary>
		public void NextPage()
		{
			if (CanNextPage)
			{
				if (page == 0)
				{
					if (!FinishCalibration0())
					{
						MessageBox.Show("Ошибка завершения калибровки 0", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Error);
						CalibrationStop();
						return;
					}
					// Cleared before the gain step begins, as StartCalibration does before the
					// offset step.
					RecValue = 0;
					if (!StartCalibration100())
					{
						MessageBox.Show("Ошибка начала калибровки 100", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Error);
						CalibrationStop();
						return;
					}
				}
				else if (page == 1)
				{
					if (!FinishCalibration100())
					{
						MessageBox.Show("Ошибка завершения калибровки 100", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Error);
						CalibrationStop();
						return;
					}
				}
				// Increments the field before indexing, so step 0 moves to "CalibrationGain"; the
				// Page notification is explicit because the setter is bypassed.
				SourcePage = sourcePages[++page];
				NotifyOfPropertyChange(() => Page);
			}
			NotifyOfPropertyChange(() => CanNextPage);
		}

		
	}
}
