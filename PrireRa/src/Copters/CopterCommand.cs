/*
 * Copter command codes. Each movement or rotation start code n, from 0 to 7, has its stop code at
 * n + 8, e.g. StartMovingUp 4 and StopMovingUp 12. Unlock, Lock, TakeOff, ReturnToLaunch and Land
 * follow from 0x10 to 20.
 */
namespace PrireRa.Copters
{
    public enum CopterCommand
    {
        Land = 20,
        Lock = 0x11,
        ReturnToLaunch = 0x13,
        StartMovingBack = 1,
        StartMovingDown = 5,
        StartMovingForward = 0,
        StartMovingLeft = 2,
        StartMovingRight = 3,
        StartMovingUp = 4,
        StartRotatingAnticlockwise = 6,
        StartRotatingClockwise = 7,
        StopMovingBack = 9,
        StopMovingDown = 13,
        StopMovingForward = 8,
        StopMovingLeft = 10,
        StopMovingRight = 11,
        StopMovingUp = 12,
        StopRotatingAnticlockwise = 14,
        StopRotatingClockwise = 15,
        TakeOff = 0x12,
        Unlock = 0x10
    }
}
