/*
 * Copter model identifiers. Each is a distinct power of two from 1 up to 1 << 25, and Unknown is
 * 0. The enum has no [Flags] attribute, so a combined value prints as a number rather than as
 * joined names.
 */
namespace PrireRa.Copters
{
    public enum PrireRaCopterType
    {
        Unknown = 0,
        Ghost_2_0 = 1,
        SKYWAY_2_0 = 2,
        Bat_2_0 = 4,
        STG = 8,
        Bat_1_0 = 16,
        CopterT1000 = 1 << 5,
        CopterT1000B = 1 << 6,
        CopterP = 1 << 7,
        QM4C_PATROL = 1 << 8,
        QM4C_MISSION = 1 << 9,
        ADS150 = 1 << 10,
        ADS130 = 1 << 11,
        STG1 = 1 << 12,
        STG3 = 1 << 13,
        STG8 = 1 << 14,
        STG16 = 1 << 15,
        DELTA12M = 1 << 16,
        PrireRaType7 = 1 << 17,
        PrireRaType9 = 1 << 18,
        PrireRaType10 = 1 << 19,
        VTOL = 1 << 20,
        VTOL_AM = 1 << 21,
        X52430_EL = 1 << 22,
        X52430_EL_VB1 = 1 << 23,
        EH117 = 1 << 24,
        EH117B = 1 << 25
    }
}
