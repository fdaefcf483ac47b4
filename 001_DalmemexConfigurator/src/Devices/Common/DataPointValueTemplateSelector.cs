/*
 * Two WPF template selectors pick one of three templates, set from XAML, based on a
 * DataPointCPU2's Type. The first selector covers showing the point's value and the second covers
 * editing its force value. Bool, Int16 and Int32 points get the matching template. Any other type,
 * and any item that is not a DataPointCPU2, gets null, so no template is chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmemex.Configurator.Devices.Common
{
    public class DataPointValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DataPointValueBoolTemplate { get; set; }
        public DataTemplate DataPointValueInt16Template { get; set; }
        public DataTemplate DataPointValueInt32Template { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null || !(item is DataPointCPU2))
            {
                return null;
            }
            var data = (DataPointCPU2)item;
            // There is no UInt32 case, so such points fall through to null here even though
            // DataPointCPU2 reads and forces them.
            switch (data.Type)
            {
                case CP.DataTypes.kDataTypeBool:
                    {
                        return DataPointValueBoolTemplate;
                    }
                case CP.DataTypes.kDataTypeInt16:
                    {
                        return DataPointValueInt16Template;
                    }
                case CP.DataTypes.kDataTypeInt32:
                    {
                        return DataPointValueInt32Template;
                    }
            }
            return null;
        }
    }

    public class DataPointForceValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DataPointForceValueBoolTemplate { get; set; }
        public DataTemplate DataPointForceValueInt16Template { get; set; }
        public DataTemplate DataPointForceValueInt32Template { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null || !(item is DataPointCPU2))
            {
                return null;
            }
            var data = (DataPointCPU2)item;
            // This switch uses the same mapping as the value selector, so a point's value cell and
            // force cell split by type in the same way.
            switch (data.Type)
            {
                case CP.DataTypes.kDataTypeBool:
                    {
                        return DataPointForceValueBoolTemplate;
                    }
                case CP.DataTypes.kDataTypeInt16:
                    {
                        return DataPointForceValueInt16Template;
                    }
                case CP.DataTypes.kDataTypeInt32:
                    {
                        return DataPointForceValueInt32Template;
                    }
            }
            return null;
        }
    }
}
