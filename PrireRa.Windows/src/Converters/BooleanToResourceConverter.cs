using System.Windows;

namespace PrireRa.Windows.Converters
{
    public class BooleanToResourceConverter : BooleanConverter<object>
    {
        /// <summary>
        /// The base values are never used because True and False are overridden to resolve keys.
        /// </summary>
        public BooleanToResourceConverter() : base(null, null) { }

        /// <summary>
        /// Resource to return when the boolean value is false
        /// </summary>
        public override object False
        {
            // Looked up on every read, so a null or missing key yields null instead of throwing.
            get { return Application.Current.TryFindResource(FalseKey); }
        }

        public object FalseKey { get; set; }

        /// <summary>
        /// Resource to return when the boolean value is true
        /// </summary>
        public override object True
        {
            get { return Application.Current.TryFindResource(TrueKey); }
        }

        public object TrueKey { get; set; }
    }
}
