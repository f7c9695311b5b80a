using System;

namespace PrireRa.Models
{
    public class TargetPositionEventArgs : EventArgs
    {
    }

    public class CCUDataReceivedEventArgs : EventArgs
    {
    }

    public class ExtSensorData : EventArgs
    {
    }

    public class ObstaclesDistance : EventArgs
    {
    }
}
