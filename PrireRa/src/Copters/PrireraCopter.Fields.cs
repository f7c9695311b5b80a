using PrireRa.Communication;
using PrireRa.Protocols;
using System;
using System.Collections.Generic;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    /// <summary>
    /// The state of the link engine: the backing fields of its properties and events, the link
    /// state of the reader and heartbeat loops, and the sensor readings of the analysers.
    /// </summary>
    public partial class PrireraCopter : UIOperationDispatcher
    {
        private float aes;
        private float aet;
        private float aeu;
        private float aev;
        private float aew;
        private ushort aex;
        private int aey;
        private short aez;
        private ushort afa;
        private byte afb;
        private double[] afc;
        private String afd;
        private byte afe;
        private MAV_TYPE aff;
        private MAV_AUTOPILOT afg;
        private byte afh;
        private byte afi;
        private byte afj;
        private Boolean afk;
        private Boolean afl;
        private UInt32 afm;
        private float afn;
        private byte afo;
        private float afp;
        private float afq;
        private float afr;
        private float afs;
        private float aft;
        private float afu;
        private bool afv;
        private float afw;
        private byte aga;
        private float agb;
        private byte agc;
        private float agd;
        private float age;
        private float agf;
        private double agg;
        private double agh;
        private float agi;
        private float agj;
        private Int16 agk;
        private short agl;
        private float agm;
        private float agn;
        private float ago;
        private float agp;
        private float agq;
        private float agr;
        private float ags;
        private short agt;
        private float agu;
        private float agv;
        private float agw;
        private UInt16 agx;
        private UInt16 agy;
        private UInt16 agz;
        private UInt16 aha;
        private UInt16 ahb;
        private UInt16 ahc;
        private UInt16 ahd;
        private UInt16 ahe;
        private float ahf;
        private Byte ahg;
        private UInt32 ahh;
        private byte ahi;
        private byte ahj;
        private byte ahk;
        private ushort ahl;
        private ushort ahm;
        private ushort ahn;
        private byte aho;
        private byte ahp;
        private byte[] ahq;
        private byte ahr;
        private byte ahs;
        private byte aht;
        private byte ahu;
        private byte ahv;
        private bool ahw;
        private string ahx;
        private IConnection ahy;
        private ushort ahz;
        private bool aia;
        private byte aib;
        private uint aic;
        private ushort aid;
        private ushort aie;
        private ushort aif;
        private EventHandler aig;
        private ErrorDataEventHandle aih;
        private GetLogData aii;
        private EventHandler<MessageCreatedEventArgs> aij;
        private EventHandler<PacketReceivedEventArgs> aik;

        private readonly bool _autoSendHeartbeat;
        private readonly bool _autoRequestData;
        /// <summary>True from ConnectAsync to DisconnectAsync: the reader and heartbeat loops run while it is set.</summary>
        private volatile bool _commOK;
        /// <summary>Set once the data streams have been requested on this link.</summary>
        private bool sendReq;
        /// <summary>Heartbeats sent since the last one received.</summary>
        private int _dataTimeOut;
        private DateTime heatbeatSend;
        private bool giveComport;
        private float altoffset;
        private readonly byte[] _readBuffer = new byte[6 + 255 + 2];
        private ulong iDataCount;
        private uint iErrorData;
        private readonly DateTime[] _packetsPerSecondBuild = new DateTime[256];
        private MAVState MAV = new MAVState();

        /// <summary>
        /// The start byte of the frames this copter reads.
        /// </summary>
        public byte MAVLINK_STX { get; set; } = (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1;

        /// <summary>
        /// Set when an old flight controller reports the vendor's extension (its second heartbeat).
        /// </summary>
        public bool IsOldFCSWithPRIRERAExt { get; set; }

        /// <summary>
        /// Set once an RC_CHANNELS_RAW packet has arrived; cleared when heartbeats stop coming.
        /// </summary>
        public bool BInitChannel { get; set; }

        /// <summary>
        /// Parameter values and types by name, as PARAM_VALUE reported them; a value is null while
        /// a new reading is awaited.
        /// </summary>
        public Dictionary<string, float?> param { get; } = new Dictionary<string, float?>();
        public Dictionary<string, MAV_PARAM_TYPE> param_types { get; } = new Dictionary<string, MAV_PARAM_TYPE>();

        public bool bGPSBadHealth;
        public bool bGyroBadHealth;
        public bool bAccel;
        public bool bCompass;
        public bool bBarometer;

        public short gx, gy, gz, ax, ay, az, mx, my, mz;
        public short gx2, gy2, gz2, ax2, ay2, az2, mx2, my2, mz2;
        public short mag_ofs_x, mag_ofs_y, mag_ofs_z;
        public float mag_declination;
        public int raw_press;
        public int raw_temp;
        public float gyro_cal_x;
    }
}
