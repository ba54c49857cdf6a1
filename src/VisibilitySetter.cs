/*
 * Converts a boolean binding value to a WPF Visibility and back, for use as a binding converter.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MelveRen
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class VisibilitySetter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility ReturnVal;
            // The value must be a boxed bool, since the cast throws on null or other types; false
            // gives Hidden, which still keeps its layout space.
            if ((bool)value == true)
            {
                  ReturnVal = Visibility.Visible;
            }
            else { ReturnVal = Visibility.Hidden; } 
            return ReturnVal;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            if ((Visibility)value == Visibility.Visible)
            {
                return true;
            }
            else { return false; } 
        }
    }

}
