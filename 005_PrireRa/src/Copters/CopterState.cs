namespace PrireRa.Copters
{
    /// <summary>
    /// The numeric values are fixed, so keep them when adding states.
    /// </summary>
    public enum CopterState
    {
        CommandMode = 5,
        AutoMode = 6,
        Circling = 7,
        Following = 8,
        Returning = 9,
        Landing = 10,
        FloatMode = 3,
        HoverMode = 4,
        Initialized = 1,
        Locked = 0,
        TakingOff = 2
    }
}
