using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace PrireRa.Windows.Converters
{
    /// <summary>
    /// Converts a <see cref="Nullable{Boolean}"/> to <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Type to convert to.</typeparam>
    public class NullableBooleanConverter<T> : IValueConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NullableBooleanConverter(T trueValue, T falseValue, T nullValue)
        {
            True = trueValue;
            False = falseValue;
            Null = nullValue;
        }

        /// <summary>
        /// Value to return when the nullable boolean value is true
        /// </summary>
        public T True { get; set; }

        /// <summary>
        /// Value to return when the nullable boolean value is false
        /// </summary>
        public T False { get; set; }

        /// <summary>
        /// Value to return when the nullable boolean value is null
        /// </summary>
        public T Null { get; set; }

        /// <summary>
        /// Converts the nullable boolean value to T
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A boxed bool passes this check, since a nullable bool boxes as a plain bool or
                // as null.
                if (!(value is bool?))
                    throw new InvalidOperationException("The target must be a Nullable<bool>");
            }

            // A null value casts to an empty nullable and so returns Null.
            bool? nullable = (bool?)value;

            // If Null equals True or False, as in the Visibility subclass, ConvertBack can never
            // return null for that value.
            return !nullable.HasValue ? Null : (nullable.Value ? True : False);
        }

        /// <summary>
        /// Converts T to a nullable boolean value
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value fails this check even when T is a reference type, so null always
            // throws.
            if (!(value is T))
                throw new InvalidOperationException(string.Format("The target must be a {0}", typeof(T).Name));

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;

            T t = (T)value;

            // True is compared first, so when True and False are equal the result is true.
            if (comparer.Equals(t, True)) return new bool?(true);
            else if (comparer.Equals(t, False)) return new bool?(false);
            else return new bool?();
        }
    }

}
