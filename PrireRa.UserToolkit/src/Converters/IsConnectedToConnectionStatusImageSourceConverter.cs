/*
 * Turns a bool connection state into one of two image resources from the application's resources,
 * for one-way bindings. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PrireRa.UserToolkit.Converters
{
    public class IsConnectedToConnectionStatusImageSourceConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or is not a bool.
            bool isConnected = (bool)value;
            return App.Current.Resources[isConnected ? "ConnectedStatusImage" : "DisconnectedStatusImage"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
