namespace TaskTools.Utilities
{
    /// <summary>
    /// One waypoint as a mission item carries it: the command id, its four parameters and the
    /// position (degrees, altitude in metres).
    /// </summary>
    public class Locationwp
    {
        public byte options;
        public ushort id;
        public float p1;
        public float p2;
        public float p3;
        public float p4;
        public double lat;
        public double lng;
        public float alt;
    }
}
