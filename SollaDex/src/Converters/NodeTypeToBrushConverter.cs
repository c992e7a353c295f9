/*
 * Maps a NodeTypeEnum value to a solid brush for WPF bindings. Root1 gives green, SubNode1 brown,
 * FlightAreaPolygon blue and FlightAreaPolyline yellow.
 */
using SollaDex.Model.Mvvm;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SollaDex.Converters
{
    public class NodeTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-enum value skips every branch.
            if (value is NodeTypeEnum)
            {
                NodeTypeEnum nodeTypeEnum = (NodeTypeEnum)value;
                if (nodeTypeEnum == NodeTypeEnum.Root1)
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Green);
                }
                else if (nodeTypeEnum == NodeTypeEnum.SubNode1)
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Brown);
                }
                else if (nodeTypeEnum == NodeTypeEnum.FlightAreaPolygon)
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Blue);
                }
                else if (nodeTypeEnum == NodeTypeEnum.FlightAreaPolyline)
                {
                    return new SolidColorBrush(System.Windows.Media.Colors.Yellow);
                }

            }

            // Anything not matched above, including other enum members, falls back to green, the
            // same as Root1. A new brush is created on each call.
            return new SolidColorBrush(System.Windows.Media.Colors.Green);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 1;
        }
    }
}
