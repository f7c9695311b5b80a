/*
 * Byte codes for camera requests, declared out of numeric order. Every Get/Set pair sits on
 * consecutive codes with the getter on the even one, e.g. GetISO 12 and SetISO 13, GetDualStream
 * 0x1c and SetDualStream 0x1d.
 */
namespace PrireRa.Copters
{
    public enum CameraCommand : byte
    {
        DefaultSetting = 0x1b,
        /// <summary>
        /// GetCameraStatus is 0, so it is also the enum's default value.
        /// </summary>
        GetCameraStatus = 0,
        GetCameraTime = 8,
        GetDigitalZoom = 6,
        GetDualStream = 0x1c,
        GetISO = 12,
        GetPhotoCaptureMode = 0x10,
        GetPhotoQuality = 20,
        GetPhotoSize = 0x12,
        GetPhotoStamp = 0x16,
        GetPhotoVideoMode = 0x22,
        GetPowerStatus = 0x20,
        GetSystemType = 0x18,
        GetVersion = 10,
        GetVideoResolution = 4,
        GetWiFiStatus = 30,
        PhotoShoot = 3,
        SetCameraTime = 9,
        SetDigitalZoom = 7,
        SetDualStream = 0x1d,
        SetFormat = 0x1a,
        SetISO = 13,
        SetPhotoCaptureMode = 0x11,
        SetPhotoQuality = 0x15,
        SetPhotoSize = 0x13,
        SetPhotoStamp = 0x17,
        SetSystemType = 0x19,
        SetVideoResolution = 5,
        SetWiFiStatus = 0x1f,
        StartRecord = 1,
        StopRecord = 2,
        CameraPower_ON = 0x23,
        CameraPower_OFF = 0x24
    }
}
