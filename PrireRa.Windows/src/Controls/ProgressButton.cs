/*
 * Extends Button with an IsProcessing flag that styles and bindings can read or set.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrireRa.Windows.Controls
{
    public class ProgressButton : Button
    {
        /// <summary>
        /// A dependency property defaulting to false, so triggers can react to it.
        /// </summary>
        public static readonly DependencyProperty IsProcessingProperty = DependencyProperty.Register("IsProcessing", typeof(bool), typeof(ProgressButton), new PropertyMetadata(false));

        public bool IsProcessing
        {
            get { return (bool)GetValue(IsProcessingProperty); }
            set { SetValue(IsProcessingProperty, value); }
        }
    }
}
