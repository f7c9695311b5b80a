using System.Windows;

namespace PrireRa.Windows.Converters
{
    /// <summary>
    /// Converts a <see cref="Nullable{Boolean}"/> to <see cref="Visibility"/>
    /// </summary>
    public sealed class NullableBooleanToVisibilityConverter : NullableBooleanConverter<Visibility>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NullableBooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed)
        {

        }
    }
}
