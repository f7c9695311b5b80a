/*
 * Declares private EHCopter state for file sending, the 2D flight distance, a timestamp, and a
 * take-off counter. It also holds delegate and flag backing fields.
 */
namespace PrireRa.Copters
{
  using System;
  using PrireRa.FileTransfer;
  using PrireRa.Geography;
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  partial class EHCopter
  {
    private FileSender _fileSender;

    private double _FlightDistance2D;

    DateTime _hasBmsTimeForOldFs;


    /// <summary>
    /// As an int field it starts at zero until code in the class changes it.
    /// </summary>
    int _takeOffCount;

    // Backing delegates of the events with explicit accessors, and of HasSdCard.
    private EventHandler<string> _receivedGettingCopterId;
    private EventHandler _gotLogData;
    private EventHandler<CameraTransReplyEventArgs> _cameraTransReplied;
    private bool _hasSdCard;
  }
}
