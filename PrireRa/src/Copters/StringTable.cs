namespace PrireRa.Copters
{
    /// <summary>
    /// Stand-in for an obfuscator's hidden-string table that is not in the repository. It holds no
    /// table and returns no plain text: Get gives back the id's digits, so the property names and
    /// format strings that CopterImplSharedPart takes from it are those digits.
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int id)
        {
            return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace PrireRa.Copters
{
    /// <summary>
    /// Stand-in for a second obfuscator's string decryptor that is not in the repository (EHCopter
    /// and its parameter names). Like StringTable it holds no table and returns no plain text: Get
    /// gives back the id's digits.
    /// </summary>
    internal static class EHCopterStringTable
    {
        public static string Get(int id)
        {
            return StringTable.Get(id);
        }
    }
}
