/*
 * Maps an integer online status to a brush. A status of 0 gives green; 1, 6, 9 and 10 give orange;
 * any other int gives red; and a value that is not an int gives null.
 */
using System;
using System.Windows.Media;
using Dalmemex.Common.Wpf;

namespace Dalmemex.Configurator.Devices.Common
{
    internal class OnlineToColorConverter : ConvertorBase<OnlineToColorConverter>
    {
        /// <summary>
        /// The brushes are created once per converter instance and reused for every conversion.
        /// </summary>
        private readonly Brush OnlineBrush = new SolidColorBrush(Colors.LimeGreen);
        private readonly Brush OnlineErrorBrush = new SolidColorBrush(Colors.Orange);
        private readonly Brush OfflineBrush = new SolidColorBrush(Colors.Red);

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is int))
            {
                return null;
            }
            switch ((int)value)
            {
                case 0: return OnlineBrush;
                case 1:
                case 6:
                case 9:
                case 10:
                    return OnlineErrorBrush;
                default: return OfflineBrush;
            }
        }
    }
}
