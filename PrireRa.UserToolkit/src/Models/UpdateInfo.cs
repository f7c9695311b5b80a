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
                // VersionText is recomputed only on change, so setting 0 on a new instance leaves
                // it null.
                var isavailable = _version != value;
                Set(ref _version, value);
                if (isavailable)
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
            // The version is read as t*4096 + m*256 + rest; e.g. 4354 gives 1, 1 and 2, shown as
            // "1.1.02".
            var t = Math.DivRem(version, 1 << 12, out remainder);
            var m = Math.DivRem(remainder, 1 << 8, out remainder);
            return string.Format("{0}.{1}.{2}", t, m, remainder.ToString("D2"));
        }
    }
}
