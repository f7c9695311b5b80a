namespace PrireRa.Copters
{
  using PluginFramework;
  using System;
  using PrireRa.CommShared;
  using PrireRa.FileTransfer;
  using PrireRa.Geography;
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Collections.Generic;
  using PrireRa.UDP.PrivateCommProtocol;

  partial class EHCopter
  {
    internal PrireraCopter _internalCopter;
    protected EHCopter.MainLoop _mainLoop;
    protected int _setModeCount = 0;
    private float _takeOffAlt;
    private mavlink_prirera_stream2_t _prireraStream2 = new mavlink_prirera_stream2_t();
    private byte _sixSidedCalibrationStep = 0;
    private bool _bBeginSixSidedCalibration = false;
    private CancellationTokenSource _ctsMainLoop;
    private ManualResetEventSlimEx _gotBoolLoaderSignal;
    private readonly RequestNReplyManager _canReqNRlyMgr;
    private byte _seqForSendingDGPS;
    private byte _seqIndex;
    private ManualResetEventSlimEx _signalGetHomePosition;
    private ManualResetEventSlimEx _signalSetHomePosition;
    private ManualResetEventSlimEx _signalGetRallyPoint;
    /// <summary>
    /// The constructor creates every wait signal and the CAN request manager before any call can
    /// run, so later code can use them without null checks.
    /// </summary>
    public EHCopter(ICopterManager vManager, PrireraCopter copter, ILoader loader)
    {
      this._internalCopter = copter;
      this._loader = loader;
      this.VManager = vManager;
      this._mainLoop = new MainLoop(this);
      this._gotBoolLoaderSignal = new ManualResetEventSlimEx(false);

      this._signalCcu = new ManualResetEventSlim(false);
      this._signalCmmLatency = new ManualResetEventSlimEx(false);
      this._signalForGetFcuId = new ManualResetEventSlim(false);
      this._signalForGetCopterId = new ManualResetEventSlim(false);
      this._signalGetHomePosition = new ManualResetEventSlimEx(false);
      this._signalSetHomePosition = new ManualResetEventSlimEx(false);
      this._signalGetRallyPoint = new ManualResetEventSlimEx(false);
      // SendCANDataAsync and CalibrateBallPTZ borrow and return contexts here, and each context Id
      // is sent as the CAN packet id.
      this._canReqNRlyMgr = new RequestNReplyManager();
    }

    public PrireraCopter InternalCopter
    {
      get { return _internalCopter; }
    }

    private EventHandler _eventHandler;

    public virtual Task RebootAsync(bool bootloaderMode = false)
    {
      return this._internalCopter.RebootAsync(bootloaderMode);
    }

    private EventHandler<CameraTransReplyEventArgs> _cameraTransReply;

    /// <summary>
    /// Add and remove swap the handler with CompareExchange in a loop, so concurrent subscribers
    /// never lose each other's handlers without taking a lock.
    /// </summary>
    public event EventHandler<CameraTransReplyEventArgs> CameraTransReply
    {
      remove
      {
        EventHandler<CameraTransReplyEventArgs> eventHandler = _cameraTransReply;
        EventHandler<CameraTransReplyEventArgs> eventHandler2;

        do
        {
          eventHandler2 = eventHandler;

          // If another thread changed the field since it was read, the exchange fails and the loop
          // retries with the new value.
          eventHandler = System.Threading.Interlocked.CompareExchange(
            ref _cameraTransReply,
            (EventHandler<CameraTransReplyEventArgs>)Delegate.Remove(eventHandler2, value),
            eventHandler);
        } while (eventHandler != eventHandler2);
      }
      // Adding mirrors removal, combining into a fresh delegate so readers never see a half-built
      // list.
      add
      {
        EventHandler<CameraTransReplyEventArgs> eventHandler = _cameraTransReply;
        EventHandler<CameraTransReplyEventArgs> eventHandler2;

        do
        {
          eventHandler2 = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(
            ref _cameraTransReply,
            (EventHandler<CameraTransReplyEventArgs>)Delegate.Combine(eventHandler2, value),
            eventHandler);
        } while (eventHandler != eventHandler2);
      }
    }

    bool _fetchingFirmwareVersion;
    bool _fetchingCopterType;
    bool _fetchingUniqueId;
  }
}
