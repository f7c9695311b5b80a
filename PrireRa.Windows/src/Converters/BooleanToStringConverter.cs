/*
 * Turns true into "True" and anything else into "False"; only "True" converts back to true.
 */
namespace PrireRa.Windows.Converters
{
    public sealed class BooleanToStringConverter : BooleanConverter<string>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BooleanToStringConverter() : base("True", "False") { }
    }
}
