/*
 * Holds one CPU2 data point for live monitoring and forcing. SetData decodes raw bytes read from
 * the device into ResultValue according to the point's type. The user edits ForceValue,
 * ForceValueChanged compares that edit with the current result, and GetForceValue encodes the edit
 * back into bytes. Int16 points are scaled by CalibrationCoefficient in both directions. Types
 * other than the four handled leave the values untouched: GetForceValue returns null and no change
 * is reported.
 */
using System;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Devices.Common.CP;

namespace Dalmemex.Configurator.Devices.Common
{
    public class DataPointCPU2 : CfgViewModelBase
    {
        /// <summary>
        /// The number of Int16 raw counts per displayed unit. A raw 1638 reads as 1638 / 163.84 ≈
        /// 9.998, and an entered 10 is sent as 1638.4, which is truncated to 1638.
        /// </summary>
        private const float CalibrationCoefficient = 163.84f;

        private object realValue;
        private object resultValue;
        private bool isForced;
        private bool force;
        private object forceValue;
        public uint Id { get; set; }
        public DataTypes Type { get; private set; }
        public uint Description { get; private set; }
        public object RealValue
        {
            get { return realValue; }
            private set { this.Set(ref realValue, value); }
        }
        public object ResultValue
        {
            get { return resultValue; }
            private set { this.Set(ref resultValue, value); }
        }
        public bool IsForced
        {
            get { return isForced; }
            set { this.Set(ref isForced, value); }
        }
        public bool Force
        {
            get { return force; }
            set { this.Set(ref force, value); }
        }
        public object ForceValue
        {
            get { return forceValue; }
            set { this.Set(ref forceValue, value); }
        }

        public DataPointCPU2(uint id, DataTypes type, uint description)
        {
            this.Id = id;
            this.Type = type;
            this.Description = description;
            // ForceValue starts as a zero of the type the force path unboxes or parses. Int16 gets
            // a float because its value is entered in scaled units. Any other type leaves
            // ForceValue null.
            if (this.Type == DataTypes.kDataTypeBool)
            {
                this.ForceValue = false;
            }
            else if (this.Type == DataTypes.kDataTypeInt16)
            {
                this.ForceValue = 0.0f;
            }
            else if (this.Type == DataTypes.kDataTypeUInt32)
            {
                this.ForceValue = (uint)0;
            }
            else if (this.Type == DataTypes.kDataTypeInt32)
            {
                this.ForceValue = 0;
            }
        }

        public void SetData(byte[] data)
        {
            // BitConverter reads from offset 0 in the machine's byte order, and throws if data is
            // shorter than the type needs.
            if (this.Type == DataTypes.kDataTypeBool)
            {
                this.ResultValue = BitConverter.ToBoolean(data, 0);
            }
            else if (this.Type == DataTypes.kDataTypeInt16)
            {
                // Dividing by the float constant stores a float. For example, a raw -3277 becomes
                // about -20.0.
                this.ResultValue = BitConverter.ToInt16(data, 0) / CalibrationCoefficient;
            }
            else if (this.Type == DataTypes.kDataTypeUInt32)
            {
                this.ResultValue = BitConverter.ToUInt32(data, 0);
            }
            else if (this.Type == DataTypes.kDataTypeInt32)
            {
                this.ResultValue = BitConverter.ToInt32(data, 0);
            }
        }

        public bool ForceValueChanged()
        {
            if (this.Type == DataTypes.kDataTypeBool)
            {
                // SetData must have run first, because a null ResultValue cannot be unboxed.
                return ((bool)this.resultValue != (bool)this.forceValue);
            }
            else if (this.Type == DataTypes.kDataTypeInt16)
            {
                float newValue;
                // TryParse uses the current culture. An entry it cannot parse leaves newValue at
                // 0, so that value is compared, and sent by GetForceValue, as zero.
                float.TryParse(this.forceValue.ToString(), out newValue);
                // The entered value is scaled to the raw counts GetForceValue sends and compared
                // with ResultValue scaled back to raw counts.
                newValue *= CalibrationCoefficient;
                // Example: an entry of 10 scales to 1638.4, which is truncated to 1638. A result
                // of 9.998 rounds back to 1638, so no change is reported.
                return ((short)newValue != (short)Math.Round((float)this.resultValue * CalibrationCoefficient));
            }
            else if (this.Type == DataTypes.kDataTypeUInt32)
            {
                uint newValue;
                uint.TryParse(this.forceValue.ToString(), out newValue);
                // ResultValue is unboxed as uint, which matches what SetData stores for this type.
                return ((uint)this.resultValue != newValue);
            }
            else if (this.Type == DataTypes.kDataTypeInt32)
            {
                int newValue;
                int.TryParse(this.forceValue.ToString(), out newValue);
                return ((int)this.resultValue != newValue);
            }
            // Unhandled types never report a change.
            return false;
        }

        public byte[] GetForceValue()
        {
            if (this.Type == DataTypes.kDataTypeBool)
            {
                return BitConverter.GetBytes((bool)this.forceValue);
            }
            else if (this.Type == DataTypes.kDataTypeInt16)
            {
                float newValue;
                float.TryParse(this.forceValue.ToString(), out newValue);
                // The cast to short truncates toward zero and does not clamp scaled values that
                // fall outside the short range.
                newValue *= CalibrationCoefficient;
                return BitConverter.GetBytes((short)newValue);
            }
            else if (this.Type == DataTypes.kDataTypeUInt32)
            {
                uint newValue;
                uint.TryParse(this.forceValue.ToString(), out newValue);
                return BitConverter.GetBytes(newValue);
            }
            else if (this.Type == DataTypes.kDataTypeInt32)
            {
                int newValue;
                int.TryParse(this.forceValue.ToString(), out newValue);
                return BitConverter.GetBytes(newValue);
            }
            // Null means there are no force bytes for this type.
            return null;
        }
    }
}
