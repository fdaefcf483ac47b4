/*
 * Chooses the WPF data template for a channel row from two facts about the channel: its IEC 60870
 * data type and whether its Id is even or odd. SelectTemplate reads only DataType and Id from the
 * item, and the template properties hold the candidates. A property left unset makes its matching
 * case return null.
 */
using System.Windows;
using System.Windows.Controls;
using Dalmemex.Common.IEC60870;

namespace Dalmemex.Configurator.Devices.TADIO3
{
    internal class ChannelTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ChannelDataTypeNone { get; set; }

        public DataTemplate ChannelDataTypeUndefOdd { get; set; }

        public DataTemplate ChannelDataTypeUndefEven { get; set; }

        public DataTemplate ChannelDataTypeAI { get; set; }

        public DataTemplate ChannelDataTypeDPIOdd { get; set; }

        public DataTemplate ChannelDataTypeITIOdd { get; set; }

        public DataTemplate ChannelDataTypeITIEven { get; set; }

        public DataTemplate ChannelDataTypeSPIOdd { get; set; }

        public DataTemplate ChannelDataTypeSPIEven { get; set; }
        public DataTemplate ChannelDataTypeDCOOdd { get; set; }

        public DataTemplate ChannelDataTypeSCOOdd { get; set; }

        public DataTemplate ChannelDataTypeSCOEven { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Anything that is not a channel view model, including null, gets no template.
            if (item == null || !(item is CellularDevice.Cell.Channel.ChannelBaseViewModel))
            {
                return null;
            }

            CellularDevice.Cell.Channel.ChannelBaseViewModel channel = item as CellularDevice.Cell.Channel.ChannelBaseViewModel;

            // DataType is cast to the enum, so a value that matches none of the listed members
            // falls to default and gets no template.
            switch ((IEC60870DataType)channel.DataType)
            {
                case IEC60870DataType.BUNDEF:
                    // Parity comes from the low bit of Id: Id 6 is even and Id 7 is odd.
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeUndefEven : ChannelDataTypeUndefOdd;
                // Both of these types use the AI template whatever the Id parity.
                case IEC60870DataType.BME:
                case IEC60870DataType.BFE:
                    return ChannelDataTypeAI;
                case IEC60870DataType.BDPI:
                    // For this type an even Id gets the None template, so only odd channels get a
                    // type-specific one: Id 4 gets None and Id 5 gets DPIOdd.
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeNone : ChannelDataTypeDPIOdd;
                case IEC60870DataType.BITI:
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeITIEven : ChannelDataTypeITIOdd;
                case IEC60870DataType.BSPI:
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeSPIEven : ChannelDataTypeSPIOdd;
                case IEC60870DataType.BDCO:
                    // Same even-to-None rule as the double-point input case above.
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeNone : ChannelDataTypeDCOOdd;
                case IEC60870DataType.BSCO:
                    return (channel.Id & 0x01) == 0 ? ChannelDataTypeSCOEven : ChannelDataTypeSCOOdd;
                default:
                    return null;
            }
        }
    }
}
