using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace PrireRa.Windows.Converters
{
    /// <summary>
    /// Converts a <see cref="Boolean"/> to or from a specified value.
    /// </summary>
    /// <typeparam name="T">Type to convert from or to.</typeparam>
    public class BooleanConverter<T> : IValueConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        /// <summary>
        /// Value to return when bound source value is false
        /// </summary>
        public virtual T False { get; set; }

        /// <summary>
        /// Value to return when bound source value is true
        /// </summary>
        public virtual T True { get; set; }

        /// <summary>
        /// Converts a <see cref="Boolean"/> to <typeparamref name="T"/>.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a non-bool or any other type all give False.
            return (value is bool && (bool)value) ? True : False;
        }


        /// <summary>
        /// Converts a <typeparamref name="T"/> to <see cref="Boolean"/>.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything not equal to True, including null, converts back to false; False itself is
            // never compared.
            return (value is T && EqualityComparer<T>.Default.Equals((T)value, True));
        }
    }
}
