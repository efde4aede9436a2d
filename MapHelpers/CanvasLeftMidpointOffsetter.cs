/*
 * Binding converter that turns a size into its negated half, e.g. 40 becomes -20, to centre an
 * element on a point.
 */
using System;
using System.Windows.Data;

namespace MapHelpers
{
	public class CanvasLeftMidpointOffsetter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Double v = (Double)value;
			return -v/2.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The reverse conversion ignores its input and always returns 0.
			return 0;
		}
	}
}
