/*
 * A WPF binding converter that negates a Boolean in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelveRen {
	[ValueConversion(typeof(Boolean),typeof(Boolean))]
	public class DataInverter : IValueConverter {
		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture) {
			// Unboxing throws if value is null or not a Boolean.
			return !(Boolean)value;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture) {
			return !(Boolean)value;
		}
	}
}
