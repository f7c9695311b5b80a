namespace PrireRa.Copters
{
    /// <summary>
    /// The values are single bits, although there is no Flags attribute.
    /// </summary>
    public enum PrireRaCopterType
    {
        Unknown = 0,
        Ghost_2_0 = 1,
        SKYWAY_2_0 = 2,
        Bat_2_0 = 4,
        STG = 8,
        Bat_1_0 = 16
    }
}
