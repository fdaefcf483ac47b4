/*
 * Holds the state shared by the analog channel view models: a committed and a pending signal type,
 * offset, gain, the calibration type and a scaled sample. SetData divides an incoming raw value
 * into the data field and then derives AbsoluteValue from the committed range. Subclasses supply
 * the selectable ranges and may override the signal-type properties and the calibration events.
 */
using Dalmemex.Common;
using Dalmemex.Configurator.Devices.Common;
using System.Collections.Generic;

namespace Dalmemex.Configurator.Devices.CellularDevice.Cell.Channel
{
    abstract internal class ChannelAIBaseViewModel : ChannelBaseViewModel, ICalibratable
    {
        /// <summary>
        /// Stores the sample already divided by 163.84, so a raw 16384 is kept as 100.
        /// </summary>
        protected float data;

        public abstract List<MeasuringRange> SignalTypeCollection
        { get; }

        public virtual event CalibrateEventHandler CalibrateOffsetEvent;

        public virtual event CalibrateEventHandler CalibrateGainEvent;

        private MeasuringRange signalType;
        /// <summary>
        /// Assigning this also copies the value into SignalTypeNew; ChangeCmd performs the reverse
        /// copy on commit.
        /// </summary>
        public virtual MeasuringRange SignalType
        {
            get
            {
                return signalType;
            }
            set
            {
                if (Set(ref signalType, value))
                {
                    SignalTypeNew = signalType;
                }
            }
        }

        private MeasuringRange signalTypeNew;
        public virtual MeasuringRange SignalTypeNew
        {
            get
            {
                return signalTypeNew;
            }
            set
            {
                Set(ref signalTypeNew, value);
            }
        }

        private int offset = 0;
        public int Offset 
        { 
            get
            {
                return offset;
            }

            set
            {
                Set(ref offset, value);
            }
        }

        private int gain = 0;
        public int Gain
        {
            get
            {
                return gain;
            }

            set
            {
                Set(ref gain, value);
            }
        }

        private byte clbType;
        public byte ClbType
        {
            get
            {
                return clbType;
            }

            set
            {
                Set(ref clbType, value);
            }
        }

        private float absoluteValue;
        public float AbsoluteValue
        {
            get
            {
                return absoluteValue;
            }
            private set
            {
                Set(ref absoluteValue, value);
            }
        }

        protected ChannelAIBaseViewModel(byte chNum) : base(chNum) { }

        protected ChannelAIBaseViewModel(byte chNum, DataPointCPU2 dp) : base(chNum, dp) { }
        
        public override object GetData()
        {
            return data;
        }

        public override void SetData(object odata)
        {
            // Convert.ToSingle accepts any convertible numeric value, so the raw sample does not
            // have to arrive as a float.
            var sampleData = System.Convert.ToSingle(odata) / 163.84f;
            Set(ref data, sampleData, nameof(Data));
            AbsoluteValueCalc();
        }

        protected void AbsoluteValueCalc()
        {
            NotifyOfPropertyChange(nameof(Data));
            // The range's [0,0] entry is used as the minimum and [0,1] as the maximum of the
            // committed signal type.
            var range = SignalType.GetRange();
            float minRange = range[0, 0];
            float maxRange = range[0, 1];
            float dataVal = System.Convert.ToSingle(Data);
            // Data is treated as a percentage of the span; with a minimum of 4, a maximum of 20
            // and Data of 50, the result is 16 / 100 * 50 + 4 = 12.
            AbsoluteValue = (float)((maxRange - minRange) / 100.0 * dataVal) + minRange;
        }        

        public virtual void ChangeCmd(string parameter)
        {
            // The parameter string is the name of the edited pending property; on a match the
            // pending value is committed, and OnParameterChanged(null) passes the change on.
            if (parameter == "SignalTypeNew")
            {
                SignalType = SignalTypeNew;
                OnParameterChanged(null);
            }
        }

        public void CalibrateOffset()
        {
            // Raises only the Start0 action and reads nothing back from the event args.
            CalibrationAction action = new(CalibrationType.Start0);
            CalibrateOffsetEvent?.Invoke(this, new CalibrateEventArgs(action));
        }

        public void CalibrateGain()
        {
            CalibrationAction action = new(CalibrationType.Start100);
            CalibrateGainEvent?.Invoke(this, new CalibrateEventArgs(action));
        }
    }
}
