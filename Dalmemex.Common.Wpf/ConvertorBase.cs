using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// Value converter that can be used straight in XAML as a markup extension; every use gets
    /// the one instance of T.
    /// </summary>
    public abstract class ConvertorBase<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return instance ?? (instance = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
