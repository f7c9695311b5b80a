namespace PrireRa.Copters
{
	/// <summary>
	/// Mode numbers of a helicopter flight controller (the copter numbering; 8, 10 and 12 are
	/// unused).
	/// </summary>
	internal enum Ac2modesForHelicopter
	{
		STABILIZE = 0,
		ACRO = 1,
		ALT_HOLD = 2,
		AUTO = 3,
		GUIDED = 4,
		LOITER = 5,
		RTL = 6,
		CIRCLE = 7,
		LAND = 9,
		DRIFT = 11,
		SPORT = 13,
		FLIP = 14,
		AUTOTUNE = 15,
		POSHOLD = 16,
		BRAKE = 17,
		THROW = 18,
		AVOID_ADSB = 19,
		GUIDED_NOGPS = 20
	}
}
