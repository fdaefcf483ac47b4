/*
 * Backs a four-input analog channel editor and its calibration wizard. Each committed setting,
 * SignalType or SignalConType, has a "New" twin bound to the editor. ChangeCmd copies the twin
 * back into the committed value, and assigning a committed value pushes it into the twin.
 * StartCalibration opens the "CalibrationWizard" dialog on this same object. NextPage then walks
 * the four pages in sourcePages and raises the offset and gain events that run the zero and
 * full-scale steps. Once the dialog closes, the previous signal type is restored and a Stop action
 * is raised.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Common;
using System.Collections.Generic;
using Caliburn.Micro;
using NLog;
using Dalmemex.Configurator.Core;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    /// <summary>
    /// Аналоговый канал
    /// </summary>
    sealed internal class ChannelAI4ViewModel : ChannelAIBaseViewModel
    {
        /// <summary>
        /// Byte codes used as the keys of SignalConTypeCollection and stored in SignalConType; the
        /// default 0 is TR_4Wires.
        /// </summary>
        private enum ChannelAI4ExType : byte
        {
            TR_4Wires = 0,
            TR_3Wires = 1,
        }

        /// <summary>
        /// The wizard sends Start0, Finish0 and Stop through this event and Start100 and Finish100
        /// through CalibrateGainEvent; a subscriber reports success by storing a bool in the event
        /// args' Result.
        /// </summary>
        public override event CalibrateEventHandler CalibrateOffsetEvent;

        public override event CalibrateEventHandler CalibrateGainEvent;

        /// <summary>
        /// Gives the zero and full-scale endpoints of each calibratable range; Item1 feeds
        /// CalibRange0 and Item2 feeds CalibRange100, so Ro_Cu shows 0 and 4000.
        /// </summary>
        private readonly Dictionary<MeasuringRange, Tuple<int, int>> calibRangeList = new()
        {
            { MeasuringRange.AI_0_20mA, new Tuple<int, int>(0, 20) },
            { MeasuringRange.AI_0_10mA, new Tuple<int, int>(0, 10) },
            { MeasuringRange.AI_0_70mV, new Tuple<int, int>(0, 70) },
            { MeasuringRange.Al_C, new Tuple<int, int>(0, 50) },
            { MeasuringRange.Al_J, new Tuple<int, int>(0, 100) },
            { MeasuringRange.Al_K, new Tuple<int, int>(0, 200) },
            { MeasuringRange.Al_N, new Tuple<int, int>(0, 400) },
            { MeasuringRange.Ro_Cu, new Tuple<int, int>(0, 4000) },
        };


        /// <summary>
        /// Lists the same eight ranges as the keys of calibRangeList, so both CalibRange getters
        /// find a pair for every entry; StartCalibration selects element 0, AI_0_20mA.
        /// </summary>
        public List<MeasuringRange> CalibRangeCollection { get; } = new List<MeasuringRange>
        {
            MeasuringRange.AI_0_20mA,
            MeasuringRange.AI_0_10mA,
            MeasuringRange.AI_0_70mV,
            MeasuringRange.Al_C,
            MeasuringRange.Al_J,
            MeasuringRange.Al_K,
            MeasuringRange.Al_N,
            MeasuringRange.Ro_Cu,
        };

        /// <summary>
        /// A new list is built on every read, so changes made by a caller to the returned list are
        /// not kept.
        /// </summary>
        public override List<MeasuringRange> SignalTypeCollection
        {
            get
            {
                return new List<MeasuringRange>()
                {
                    MeasuringRange.AI_4_20mA,
                    MeasuringRange.AI_0_5V,
                    MeasuringRange.AI_0_10V,
                    MeasuringRange.AI_0_20mA,
                    MeasuringRange.AI_1_10V,
                    MeasuringRange.AI_0_1V,
                    MeasuringRange.Ro_Pt_3p9851_m50_p100,
                    MeasuringRange.AI_0_10mA,
                    MeasuringRange.Al_C,
                    MeasuringRange.Al_J,
                    MeasuringRange.Al_K,
                    MeasuringRange.Al_N,
                    MeasuringRange.Ro_Cu,
                    MeasuringRange.Ro_Cu_P45p,
                    MeasuringRange.Al_C_P45p,
                    MeasuringRange.Al_J_P45p,
                    MeasuringRange.Al_K_P45p,
                    MeasuringRange.Al_N_P45p,
                    MeasuringRange.Ro_Cu_M20p,
                    MeasuringRange.Al_C_M20p,
                    MeasuringRange.Al_J_M20p,
                    MeasuringRange.Al_K_M20p,
                    MeasuringRange.Al_N_M20p,
                    MeasuringRange.Ro_Cu_M50p,
                    MeasuringRange.Al_C_M50p,
                    MeasuringRange.Al_J_M50p,
                    MeasuringRange.Al_K_M50p,
                    MeasuringRange.Al_N_M50p,
                    MeasuringRange.Ro_Cu_M200p,
                    MeasuringRange.Al_C_M200p,
                    MeasuringRange.Al_J_M200p,
                    MeasuringRange.Al_K_M200p,
                    MeasuringRange.Al_N_M200p,
                    MeasuringRange.Ro_Cu_P50p
                };
            }
        }

        private MeasuringRange signalType = MeasuringRange.AI_4_20mA;
        public override MeasuringRange SignalType
        {
            get
            {
                return signalType;
            }
            set
            {
                // Set returns false when the value is unchanged, so assigning the current range
                // neither refreshes the connection-type visibility nor overwrites a pending
                // SignalTypeNew.
                if (Set(ref signalType, value))
                {
                    ShowSignalConType = IsResistance(signalType);
                    SignalTypeNew = signalType;
                }
            }
        }

        private MeasuringRange signalTypeNew = MeasuringRange.AI_4_20mA;
        public override MeasuringRange SignalTypeNew
        {
            get
            {
                return signalTypeNew;
            }
            set
            {
                if (Set(ref signalTypeNew, value))
                {
                    // The CalibRange getters are computed from the pending value rather than the
                    // committed one, so the bound wizard labels must be told to re-read.
                    ShowSignalConType = IsResistance(signalTypeNew);
                    NotifyOfPropertyChange(nameof(CalibRange0));
                    NotifyOfPropertyChange(nameof(CalibRange100));
                }
            }
        }

        /// <summary>
        /// Returns true only for the listed ranges; the P45p and M20p variants and every current or
        /// voltage range return false, which hides the connection-type selector.
        /// </summary>
        private bool IsResistance(MeasuringRange signalType)
        {
            return (signalType == MeasuringRange.Ro_Cu) 
                    || (signalType == MeasuringRange.Al_C) 
                    || (signalType == MeasuringRange.Al_J)
                    || (signalType == MeasuringRange.Al_K)
                    || (signalType == MeasuringRange.Al_N)
                    || (signalType == MeasuringRange.Ro_Cu_M50p)
                    || (signalType == MeasuringRange.Al_C_M50p)
                    || (signalType == MeasuringRange.Al_J_M50p)
                    || (signalType == MeasuringRange.Al_K_M50p)
                    || (signalType == MeasuringRange.Al_N_M50p)
                    || (signalType == MeasuringRange.Ro_Cu_M200p)
                    || (signalType == MeasuringRange.Al_C_M200p)
                    || (signalType == MeasuringRange.Al_J_M200p)
                    || (signalType == MeasuringRange.Al_K_M200p)
                    || (signalType == MeasuringRange.Al_N_M200p)
                    || (signalType == MeasuringRange.Ro_Cu_P50p);
        }

        public Dictionary<byte, String> SignalConTypeCollection
        {
            get 
            {
                return new Dictionary<byte, string>()
                {
                    { (byte)ChannelAI4ExType.TR_3Wires, "3-x проводн." },
                    { (byte)ChannelAI4ExType.TR_4Wires, "4-x проводн." },
                };
            }
        }

        private byte signalConType = 0;
        public byte SignalConType 
        { 
            get
            {
                return signalConType;
            }
            set
            {
                // The editor's pending value follows every change to the committed one.
                if (Set(ref signalConType, value))
                {
                    SignalConTypeNew = signalConType;
                }
            }
        }
        

        private byte signalConTypeNew = 0;
        /// <summary>
        /// Holds the editor's pending choice until ChangeCmd receives "SignalConTypeNew" and
        /// commits it.
        /// </summary>
        public byte SignalConTypeNew
        {
            get
            {
                return signalConTypeNew;
            }
            set
            {
                Set(ref signalConTypeNew, value);
            }
        }

        private bool showSignalConType = false;
        public bool ShowSignalConType
        {
            get
            {
                return showSignalConType;
            }
            set
            {
                Set(ref showSignalConType, value);
            }
        }

        /// <summary>
        /// The wizard shows these pages in order, and the zero-based page field is their index.
        /// </summary>
        private static readonly List<string> sourcePages = new()
        {
            "CalibrationSelectRange",
            "CalibrationOffset",
            "CalibrationGain",
            "CalibrationFinish",
        };

        private int page = 0;

        /// <summary>
        /// The getter is one-based for display, so page 2 shows as "3 of 4", while the setter
        /// writes the zero-based field directly.
        /// </summary>
        public int Page 
        { 
            get
            {
                return page + 1; 
            }
            
            set
            {
                if (Set(ref page, value)) NotifyOfPropertyChange(nameof(CanNextPage));
            }
        }

        public int TotalPage 
        { 
            get
            {
                return sourcePages.Count; 
            }
        }

        private string sourcePage = sourcePages[0];
        public string SourcePage 
        {
            get
            {
                return sourcePage;
            }

            set
            {
                Set(ref sourcePage, value);
            }
        }

        public bool CanNextPage
        {
            get
            {
                // True on pages 0 to 2; it becomes false once page 3, "CalibrationFinish", is
                // reached.
                return page < (sourcePages.Count - 1);
            }
        }

        public int CalibRange0 
        {
            get
            {
                // A range missing from the table, such as AI_4_20mA, yields 0 here and in
                // CalibRange100.
                if (calibRangeList.ContainsKey(SignalTypeNew))
                {
                    return calibRangeList[SignalTypeNew].Item1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int CalibRange100 
        { 
            get
            {
                if (calibRangeList.ContainsKey(SignalTypeNew))
                {
                    return calibRangeList[SignalTypeNew].Item2;
                }
                else
                {
                    return 0;
                }
            }
        }

        
        public ChannelAI4ViewModel(byte chNum) : base(chNum) { }

        public ChannelAI4ViewModel(byte chNum, DataPointCPU2 dp) : base(chNum, dp) { }

        public override void ChangeCmd(string parameter)
        {
            // The base handles "SignalTypeNew", and this override adds the connection-type commit.
            base.ChangeCmd(parameter);

            if (parameter == "SignalConTypeNew")
            {
                SignalConType = SignalConTypeNew;
                OnParameterChanged(null);
            }
        }

        /// <summary>
        /// The original range is saved because the wizard switches SignalType to a calibratable one
        /// for the duration of the dialog.
        /// </summary>
        public void StartCalibration()
        {
            MeasuringRange signalTypeTemp = this.SignalType;

            // выставляем первый пункт диапазона
            SignalType = CalibRangeCollection[0];
            

            // Writing the field rather than Page resets the wizard to its first page on every run
            // without raising the setter's notification.
            page = 0;
            SourcePage = sourcePages[page];

            // Caliburn.Micro copies each member of this dynamic object onto the matching property
            // of the dialog window.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.Title = "Калибровка канала";
            settings.ResizeMode = ResizeMode.NoResize;
            settings.SizeToContent = SizeToContent.WidthAndHeight;
            settings.ShowInTaskbar = false;
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            IWindowManager windowManager = ShellBootstrapper.Container.GetInstance<IWindowManager>(null);
            // ShowDialog does not return until the wizard window closes.
            bool? result = windowManager.ShowDialog(this, "CalibrationWizard", settings);

            // возвращаем как было 
            SignalType = signalTypeTemp;
            
            // Stop is raised after every dialog run, whether or not the wizard reached its last
            // page.
            CalibrationStop();
        }

        public void CloseWizard()
        {
            // Closes the wizard with a true result, which ends the ShowDialog call inside
            // StartCalibration.
            this.TryCloseAsync(true);
        }

        private bool StartCalibration0()
        {
            CalibrationAction action = new CalibrationAction(CalibrationType.Start0);
            CalibrateEventArgs e = new(action);
            CalibrateOffsetEvent?.Invoke(this, e);
            // The bool that the offset handlers stored in Result is unboxed here as the success
            // flag; the other four helpers follow the same pattern.
            return (bool)e.Result;
        }

        private bool FinishCalibration0()
        {
            CalibrationAction action = new CalibrationAction(CalibrationType.Finish0);
            CalibrateEventArgs e = new(action);
            CalibrateOffsetEvent?.Invoke(this, e);
            return (bool)e.Result;
        }

        private bool StartCalibration100()
        {
            CalibrationAction action = new CalibrationAction(CalibrationType.Start100);
            CalibrateEventArgs e = new(action);
            CalibrateGainEvent?.Invoke(this, e);
            return (bool)e.Result;
        }

        private bool FinishCalibration100()
        {
            CalibrationAction action = new CalibrationAction(CalibrationType.Finish100);
            CalibrateEventArgs e = new(action);
            CalibrateGainEvent?.Invoke(this, e);
            return (bool)e.Result;
        }

        private bool CalibrationStop()
        {
            // Stop shares the offset event with the zero-point steps.
            CalibrationAction action = new CalibrationAction(CalibrationType.Stop);
            CalibrateEventArgs e = new(action);
            CalibrateOffsetEvent?.Invoke(this, e);
            return (bool)e.Result;
        }

        public void NextPage()
        {
            // A failed step shows an error, sends Stop and returns without advancing, so the
            // wizard stays on the current page.
            if (CanNextPage)
            {
                // Page 0 starts zero calibration, page 1 finishes it and starts full-scale
                // calibration, page 2 finishes full-scale calibration.
                if (page == 0)
                {
                    if (!StartCalibration0())
                    {
                        MessageBox.Show(
                            "Ошибка начала калибровки 0",
                            "Калибровка",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        CalibrationStop();
                        return;
                    }
                }
                else if (page == 1)
                {
                    // Page 1 must finish the zero point successfully before the full-scale step is
                    // started.
                    if (!FinishCalibration0())
                    {                    
                        MessageBox.Show(
                            "Ошибка завершения калибровки 0",
                            "Калибровка",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        CalibrationStop();
                        return;
                    }
                    if (!StartCalibration100())
                    {
                        MessageBox.Show(
                            "Ошибка начала калибровки 100",
                            "Калибровка",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        CalibrationStop();
                        return;
                    }
                }
                else if (page == 2)
                {
                    if (!FinishCalibration100())
                    {                    
                        MessageBox.Show(
                            "Ошибка завершения калибровки 100",
                            "Калибровка",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        CalibrationStop();
                        return;
                    }
                }

                // The pre-increment moves the index before the page name is looked up, so success
                // on page 0 shows "CalibrationOffset"; Page is notified by hand because the field
                // is written directly.
                SourcePage = sourcePages[++page];
                NotifyOfPropertyChange(nameof(Page));
            }

            // This notification is skipped when a failed step returns early.
            NotifyOfPropertyChange(nameof(CanNextPage));
        }
    }
}
