/*
 * Holds update details with a packed integer version whose changes also refresh a derived display
 * string, so views bound to VersionText follow the version.
 */
using GalaSoft.MvvmLight;
using System;

namespace PrireRa.UserToolkit.Models
{
    public class UpdateInfo : ObservableObject
    {
        private int _version;
        private string _VersionText;

        public string content { get; set; }
        public string date { get; set; }
        public string firmware { get; set; }
        public string param { get; set; }
        public int version
        {
            get { return _version; }
            set
            {
                // Compared before Set overwrites the field; VersionText is rebuilt only on a real
                // change, so assigning 0 to a fresh instance leaves it null.
                var changed = _version != value;
                Set(ref _version, value);
                if (changed)
                {
                    VersionText = GetVersionText(value);
                }

            }
        }

        public string VersionText
        {
            get { return _VersionText; }
            set { Set(ref _VersionText, value); }
        }

        static string GetVersionText(int version)
        {
            int remainder;
            // The version is read as major*4096 + minor*256 + rest; e.g. 4354 gives 1, 1 and 2, shown as
            // "1.1.02".
            var major = Math.DivRem(version, 1 << 12, out remainder);
            var minor = Math.DivRem(remainder, 1 << 8, out remainder);
            // D2 pads only the last part, which can be 0 to 255: 5 prints as 05, while 200 stays
            // 200.
            return string.Format("{0}.{1}.{2}", major, minor, remainder.ToString("D2"));
        }
    }
}
