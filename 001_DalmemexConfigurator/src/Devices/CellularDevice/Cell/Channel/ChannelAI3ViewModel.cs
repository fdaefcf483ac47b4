/*
 * View model for an analog input channel that also drives a four-page calibration wizard.
 * StartCalibration switches the channel to the first calibration range and shows the wizard as a
 * modal dialog with this object as its view model. NextPage then walks through sourcePages,
 * raising CalibrateOffsetEvent for the zero point and CalibrateGainEvent for full scale, and reads
 * the bool Result that a handler leaves in the event args. When the dialog closes, the earlier
 * signal type is restored and a Stop action is sent.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Dalmemex.Common;
using Dalmemex.Configurator.Core;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Modbus;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    internal sealed class ChannelAI3ViewModel : ChannelAIBaseViewModel
    {
        public override event CalibrateEventHandler CalibrateOffsetEvent;
        public override event CalibrateEventHandler CalibrateGainEvent;

        #region — LocalDefine —
        /// <summary>
        /// The wizard's page names in order, and the index into them is the page field. SourcePage
        /// shows which one is current, and the list length sets TotalPage and the CanNextPage
        /// limit.
        /// </summary>
        private static readonly List<string> sourcePages = new List<string>()
        {
            "CalibrationSelectRange",
            "CalibrationOffset",
            "CalibrationGain",
            "CalibrationFinish",
        };

        /// <summary>
        /// Gives the 0 % and 100 % points for each calibratable range. A range missing from this
        /// table makes CalibRange0 and CalibRange100 both 0.
        /// </summary>
        private readonly Dictionary<MeasuringRange, Tuple<int, int>> calibRangeList
            = new Dictionary<MeasuringRange, Tuple<int, int>>()
            {
                { MeasuringRange.I0_20, Tuple.Create(0, 20) },
                { MeasuringRange.I0_10, Tuple.Create(0, 10) }
            };
        #endregion — LocalDefine —

        #region — LocalProperties —
        private int page;
        private string sourcePage = sourcePages[0];
        #endregion — LocalProperties —

        #region — CalibrationViewInterface —
        public List<MeasuringRange> CalibRangeCollection { get; } = new List<MeasuringRange>
        {
            MeasuringRange.I0_20,
            MeasuringRange.I0_10
        };

        /// <summary>
        /// The getter is one-based for display, so page 0 reads as page 1 of 4.
        /// </summary>
        public int Page { get { return page + 1; } set { if (Set(ref page, value, nameof(Page))) NotifyOfPropertyChange(nameof(CanNextPage)); } }

        public int TotalPage => sourcePages.Count;

        public string SourcePage { get { return sourcePage; } set { Set(ref sourcePage, value, nameof(SourcePage)); } }

        /// <summary>
        /// True on pages 0 to 2 and false on page 3, the finish page.
        /// </summary>
        public bool CanNextPage => page < (sourcePages.Count - 1);

        /// <summary>
        /// For example, when SignalTypeNew is I0_10 this gives 0 and CalibRange100 gives 10.
        /// </summary>
        public int CalibRange0 => calibRangeList.ContainsKey(SignalTypeNew) ? calibRangeList[SignalTypeNew].Item1 : 0;
        public int CalibRange100 => calibRangeList.ContainsKey(SignalTypeNew) ? calibRangeList[SignalTypeNew].Item2 : 0;
        #endregion — CalibrationViewInterface —

        #region — IChannel —
        /// <summary>
        /// The first entry, I4_20, is the default that both constructors apply.
        /// </summary>
        public override List<MeasuringRange> SignalTypeCollection 
            => new List<MeasuringRange>
            {
                MeasuringRange.I4_20,
                MeasuringRange.I0_20,
                MeasuringRange.I0_5,
                MeasuringRange.U1_5,
                MeasuringRange.U0_5,
                MeasuringRange.I0_10,
                MeasuringRange.U0_10
            };
        #endregion — IChannel —

        #region — Constructors —
        public ChannelAI3ViewModel(byte chNum)
            : base(chNum)
        {
            // This runs after the base constructor, so every new channel starts on I4_20.
            SignalType = SignalTypeCollection[0];
        }
        public ChannelAI3ViewModel(byte chNum, DataPointCPU2 dp)
            : base(chNum, dp)
        {
            SignalType = SignalTypeCollection[0];
        }
        #endregion — Constructors —

        #region — CalibrationViewMethods —
        public void StartCalibration()
        {
            // The previous range is saved so it can be put back once the wizard closes, because
            // calibration needs one of the CalibRangeCollection ranges.
            var prevRange = SignalType;
            SignalType = CalibRangeCollection[0];
            page = 0;
            SourcePage = sourcePages[page];
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Калибровка канала";
            settings.ResizeMode = ResizeMode.NoResize;
            settings.SizeToContent = SizeToContent.WidthAndHeight;
            settings.ShowInTaskbar = false;
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The "CalibrationWizard" context selects the wizard view for this same view model.
            // The call is modal, so the lines after it run only once the wizard is closed.
            bool? isCalibrationSuccsess = ShellBootstrapper.Container.GetInstance<IWindowManager>().ShowDialog(this, context: "CalibrationWizard", settings: settings);
            // Whether the wizard finished or was cancelled, the old range is restored and Stop is
            // sent.
            SignalType = prevRange;
            CalibrationStop();
        }

        public void CloseWizard()
        {
            TryCloseAsync(true);
        }

        /// <summary>
        /// Each helper below raises one action and unboxes Result. If Result is not a bool the cast
        /// throws, so a subscriber must always set it.
        /// </summary>
        private bool StartCalibration0()
        {
            var calibrateEvent = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Start0), null);
            CalibrateOffsetEvent?.Invoke(this, calibrateEvent);
            return (bool)calibrateEvent.Result;
        }

        private bool FinishCalibration0()
        {
            var calibrateEvent = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Finish0), null);
            CalibrateOffsetEvent?.Invoke(this, calibrateEvent);
            return (bool)calibrateEvent.Result;
        }

        private bool StartCalibration100()
        {
            var calibrateEvent = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Start100), null);
            CalibrateGainEvent?.Invoke(this, calibrateEvent);
            return (bool)calibrateEvent.Result;
        }

        private bool FinishCalibration100()
        {
            var calibrateEvent = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Finish100), null);
            CalibrateGainEvent?.Invoke(this, calibrateEvent);
            return (bool)calibrateEvent.Result;
        }

        private bool CalibrationStop()
        {
            var calibrateEvent = new CalibrateEventArgs(new CalibrationAction(CalibrationType.Stop), null);
            // Stop, unlike the full-scale actions, goes through CalibrateOffsetEvent.
            CalibrateOffsetEvent?.Invoke(this, calibrateEvent);
            return (bool)calibrateEvent.Result;
        }

        /// <summary>
        /// Each step confirms the device action for the page being left before advancing. Leaving
        /// page 0 starts zero calibration, page 1 finishes it and starts full scale, and page 2
        /// finishes full scale. On failure Stop is sent and the page does not change.
        /// </summary>
        public void NextPage()
        {
            // On the last page nothing is sent and only CanNextPage is refreshed.
            if (CanNextPage)
            {
                if (page == 0)
                {
                    if (!StartCalibration0())
                    {
                        MessageBox.Show("Ошибка начала калибровки 0", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Hand);
                        CalibrationStop();
                        return;
                    }
                }
                else if (page == 1)
                {
                    if (!FinishCalibration0())
                    {
                        MessageBox.Show("Ошибка завершения калибровки 0", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Hand);
                        CalibrationStop();
                        return;
                    }
                    if (!StartCalibration100())
                    {
                        MessageBox.Show("Ошибка начала калибровки 100", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Hand);
                        CalibrationStop();
                        return;
                    }
                }
                else if (page == 2)
                {
                    if (!FinishCalibration100())
                    {
                        MessageBox.Show("Ошибка завершения калибровки 100", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Hand);
                        CalibrationStop();
                        return;
                    }
                }
                // The pre-increment moves the index before the name is read. After page 1
                // succeeds, page becomes 2 and SourcePage becomes "CalibrationGain". Page is
                // notified by hand because the field is written directly.
                SourcePage = sourcePages[++page];
                NotifyOfPropertyChange(nameof(Page));
            }
            // The failure branches return before this line, so CanNextPage is refreshed only when
            // the page moved or was already last.
            NotifyOfPropertyChange(nameof(CanNextPage));
        }
        #endregion — CalibrationViewMethods —
    }
}
