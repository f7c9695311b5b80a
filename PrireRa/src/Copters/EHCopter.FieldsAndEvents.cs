/*
 * Declares EHCopter's core links and exposes them. These are the wrapped internal copter, its main
 * loop, the cancellation source and wait handles for requests, and a CAN request manager. The file
 * also exposes RebootAsync, which hands the call to the internal copter. The CameraTransReply
 * event uses add and remove accessors that update the handler field without locks.
 */
namespace PrireRa.Copters
{
  using System;
  using PrireRa.Utility.Managers;
  using PrireRa.FileTransfer;
  using PrireRa.Geography;
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Collections.Generic;

  partial class EHCopter
  {
    /// <summary>
    /// Both InternalCopter and RebootAsync read this field, so it must be set before either is
    /// used.
    /// </summary>
    internal PrireraCopter _internalCopter;
    protected EHCopter.MainLoop _mainLoop;
    protected int _setModeCount = 0;
    private float _takeOffAlt;
    private mavlink_prirera_stream2_t _prireraStream2 = new mavlink_prirera_stream2_t();
    /// <summary>
    /// Starts at step 0 and with calibration not begun.
    /// </summary>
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
    public PrireraCopter InternalCopter
    {
      get { return _internalCopter; }
    }

    private EventHandler _eventHandler;

    /// <summary>
    /// Calls the wrapped copter directly, so a null _internalCopter throws NullReferenceException.
    /// Subclasses may override this method.
    /// </summary>
    public virtual Task RebootAsync(bool bootloaderMode = false)
    {
      return this._internalCopter.RebootAsync(bootloaderMode);
    }

    private EventHandler<CameraTransReplyEventArgs> _cameraTransReply;

    public event EventHandler<CameraTransReplyEventArgs> CameraTransReply
    {
      remove
      {
        // Delegates are immutable, so Delegate.Remove builds a new list. CompareExchange stores it
        // only if the field still holds the value read. If another thread has changed it, the loop
        // runs again with the value that was returned.
        EventHandler<CameraTransReplyEventArgs> eventHandler = _cameraTransReply;
        EventHandler<CameraTransReplyEventArgs> eventHandler2;

        do
        {
          eventHandler2 = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(
            ref _cameraTransReply,
            (EventHandler<CameraTransReplyEventArgs>)Delegate.Remove(eventHandler2, value),
            eventHandler);
        } while (eventHandler != eventHandler2);
      }
      add
      {
        // For example, suppose another thread adds handler B after this read. CompareExchange then
        // returns the list with B, which differs from eventHandler2. The loop retries and combines
        // into that list, so B is kept.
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

    /// <summary>
    /// These three flags mark fetches that are in progress.
    /// </summary>
    bool _fetchingFirmwareVersion;
    bool _fetchingCopterType;
    bool _fetchingUniqueId;
  }
}
