/*
 * Value converter that turns a tag string into a font family for binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Renmenia.ViewModels
{
    /// <summary>
    /// Converts "Password" to Password icon.
    /// </summary>
    public class TagToFontConverter : IValueConverter
    {
        /// <summary>
        /// Returns the embedded password font URI when value is the string Password, and Segoe UI
        /// for any other string or for null. A non-string value makes the cast throw, and the catch
        /// returns an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (((string)value == "Password"))
                    return "pack://application:,,,/Resources/#password";
                else
                    return "Segoe UI";
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// One-way only: converting back always throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
