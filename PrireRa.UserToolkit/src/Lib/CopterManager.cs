/*
 * Finds a flight controller on a serial port and keeps one connected copter for the UI to bind to.
 * StartToScanAndConnect runs a long-running background loop. Each pass disconnects any current
 * copter and calls ScanAndConnect, which matches OS port names with WMI serial-port records and
 * opens the first match whose caption fits. The loop ends when a connected copter is found, when
 * StopScanning clears ShouldScan, or when an optional timeout passes. CopterConnected and
 * ConnectionTimedOut report the outcome, and property changes on a created copter trigger
 * RESET_PARAM writes during its early heartbeats.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using PrireRa.Communication;
using PrireRa.Copters;
using PrireRa.Logging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace PrireRa.UserToolkit.Lib
{
    public class CopterManager : ObservableObject
    {
        #region Fields

        /// <summary>
        /// Rate for every SerialPortConnection opened by CreateAndConnectCopterAsync.
        /// </summary>
        private const int Baudrate = 115200;

        private readonly ISet<string> _notCopterPortNames = new HashSet<string>();
        private readonly IList<ICopter> _waitingHeartbeatCopters = new List<ICopter>();

        private ICopter _Copter;

        private bool _copterFound;

        private bool _IsConnecting;
        private ILogger _logger;
        /// <summary>
        /// Counts UnauthorizedAccessException failures when opening a port; it goes back to zero
        /// only after the user has been asked.
        /// </summary>
        private int _unauthorizedAccessCount;

        #endregion

        #region Constructors

        public CopterManager(ILogger logger)
        {
            _logger = logger;
        }

        #endregion

        #region Events

        public event EventHandler ConnectionTimedOut;

        public event EventHandler CopterConnected;

        #endregion

        #region Properties

        public ICopter Copter
        {
            get { return _Copter; }
            private set { Set(ref _Copter, value); }
        }

        public string CopterPortCaption { get; set; }

        public string CopterPortName { get; set; }

        public bool IsConnecting
        {
            get { return _IsConnecting; }
            set { Set(ref _IsConnecting, value); }
        }

        public bool ShouldScan { get; private set; }

        #endregion

        #region Methods

        public async Task PrepareForFirmwareUpdateAsync()
        {
            // Scanning stops before the disconnect, so the background loop ends at its next check
            // instead of disconnecting and reopening ports while the copter reboots.
            StopScanning();
            await Copter.DisconnectAsync().ConfigureAwait(false);
            await Copter.RebootAsync(true).ConfigureAwait(false);
        }

        public Task RestoreAfterFirmwareUpdateAsync()
        {
            // Returns a completed task at once, before any port is opened; the connection happens
            // on the background loop, and callers learn of it through CopterConnected.
            StartToScanAndConnect();
            return Task.FromResult(true);
        }

        /// <summary>
        /// A timeout of -1 means scan until a copter is found or StopScanning is called. While
        /// IsConnecting is true, further calls return without starting another loop.
        /// </summary>
        public void StartToScanAndConnect(int millisecondsTimeout = -1)
        {
            if (IsConnecting)
            {
                return;
            }
            IsConnecting = true;
            ShouldScan = true;
            Task.Factory.StartNew(() =>
            {
                // Polls once a second until the application's SyncContext exists; the timeout
                // stopwatch starts only after that.
                while (App.Current.SyncContext == null)
                {
                    Thread.Sleep(1000);
                }

                var sw = Stopwatch.StartNew();
                while (ShouldScan)
                {
                    if (_copterFound && Copter.IsConnected)
                    {
                        IsConnecting = false;
                        ShouldScan = false;
                        sw.Stop();
                        break;
                    }
                    // A copter from an earlier attempt is disconnected and given a second before
                    // ScanAndConnect opens ports again, so each attempt starts from a closed port.
                    if (Copter != null)
                    {
                        try
                        {
                            Copter.DisconnectAsync().Wait();
                            Thread.Sleep(1000);
                        }
                        catch (Exception e)
                        {
                            _logger.Log(e, Priority.High);
                        }
                    }
                    try
                    {
                        ScanAndConnect();
                        if (_copterFound && Copter.IsConnected)
                        {
                            IsConnecting = false;
                            ShouldScan = false;
                            sw.Stop();
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Log(e, Priority.High);
                        Thread.Sleep(1000);
                    }
                    // The timeout is checked only after a whole attempt, which can include the 2 s
                    // settle wait and the connect time, so the loop may run past it: with 10000
                    // ms, an attempt ending at 11500 ms raises ConnectionTimedOut then.
                    if (millisecondsTimeout != -1 && sw.ElapsedMilliseconds > millisecondsTimeout)
                    {
                        ConnectionTimedOut?.Invoke(this, EventArgs.Empty);

                        StopScanning();
                        sw.Stop();
                        break;
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Clearing ShouldScan ends the background loop at its next check; an attempt already in
        /// progress still finishes.
        /// </summary>
        public void StopScanning()
        {
            ShouldScan = false;
            IsConnecting = false;
        }

        /// <summary>
        /// Keeps the first copter that reports a heartbeat; once _copterFound is set, later
        /// heartbeats return at once. Every other copter in the waiting list is disconnected, ids
        /// differing from the winner's are recorded in _notCopterPortNames, and the list is
        /// emptied.
        /// </summary>
        private async void Copter_HeartbeatReceived(object sender, HeartbeatReceivedEventArgs e)
        {
            if (_copterFound)
            {
                return;
            }
            var copter = sender as ICopter;
            if (copter != null)
            {
                Copter = copter;
                CopterPortName = copter.Id;
                _copterFound = true;
                CopterConnected?.Invoke(this, EventArgs.Empty);

                foreach (var waitingHeartbeatCopter in _waitingHeartbeatCopters)
                {
                    if (waitingHeartbeatCopter != copter && waitingHeartbeatCopter != null)
                    {
                        await waitingHeartbeatCopter.DisconnectAsync().ConfigureAwait(false);
                        if (waitingHeartbeatCopter.Id != copter.Id)
                        {
                            _notCopterPortNames.Add(waitingHeartbeatCopter.Id);
                        }
                    }
                }

                _waitingHeartbeatCopters.Clear();
            }
        }

        private async void Copter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var copter = sender as ICopter;
            // Sends RESET_PARAM 0 on even heartbeat counts up to 16, so a copter counting up from
            // 1 gets it at 2, 4, … 16, eight times. The cast result is used without a null check,
            // so sender has to be an ICopter.
            if (e.PropertyName == "HeartbeatCount" && copter.HeartbeatCount <= 16 && copter.HeartbeatCount % 2 == 0)
            {
                await ResetParamAsync().ConfigureAwait(false);
            }
        }

        private async Task<EHCopter> CreateAndConnectCopterAsync(string portName, string portCaption)
        {
            var connection = new SerialPortConnection(portName, Baudrate);
            var copter = new EHCopter(connection, true, true)
            {
                Id = portName,
                Name = portCaption
            };
            try
            {
                await copter.ConnectAsync().ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                // The first five failures are rethrown to the scan loop, which logs them and
                // retries, with the count going from 0 to 5. On the sixth failure the count resets
                // and the user is asked.
                if (_unauthorizedAccessCount < 5)
                {
                    _unauthorizedAccessCount++;
                    throw;
                }
                else
                {
                    _unauthorizedAccessCount = 0;
                    var userConfirmed = false;
                    // The callback sets userConfirmed, and the loop below blocks this thread,
                    // polling every 500 ms, until some recipient of the PortOccupied token runs
                    // it. The copter is then returned unconnected.
                    Messenger.Default.Send(new NotificationMessageAction("端口被占用", () =>
                    {
                        userConfirmed = true;
                    }), "PortOccupied");
                    while (!userConfirmed)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
            catch (IOException)
            {
                // On an I/O error the copter is disconnected and still returned, so the caller
                // sees IsConnected false rather than an exception.
                await copter.DisconnectAsync().ConfigureAwait(false);
            }
            return copter;
        }

        private async Task ResetParamAsync()
        {
            var ehCopter = Copter as EHCopter;
            if(ehCopter!=null)
            {
                try
                {
                    // Timeouts are logged and swallowed here; any other exception goes up to the
                    // async void caller.
                    await ehCopter.InternalCopter.SetParamOnceAsync("RESET_PARAM", 0f).ConfigureAwait(false);
                    _logger.Log("Set RESET_PARAM 0", Category.Info, Priority.None);
                }
                catch (TimeoutException te)
                {
                    _logger.Log(te, Priority.High);
                }
            }
        }

        private void ScanAndConnect()
        {
            // Reset first, so an empty scan or a failed connect reports not found.
            _copterFound = false;

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                var pass = 1;
                while (true)
                {
                    var portNames = SerialPort.GetPortNames();
                    ManagementBaseObject[] ports;
                    using (var portObjects = searcher.Get())
                    {
                        ports = portObjects.Cast<ManagementBaseObject>().ToArray();
                    }
                    // Keeps only ports present both in SerialPort.GetPortNames and, by DeviceID,
                    // in WMI Win32_SerialPort. It then takes the first whose Caption starts with
                    // one of the three prefixes, in GetPortNames order.
                    var comPortInfo = (from n in portNames join p in ports on n equals p["DeviceID"].ToString() select new { Name = n, Caption = p["Caption"].ToString() }).FirstOrDefault(p => p.Caption.StartsWith("prirera") || p.Caption.StartsWith("USB") || p.Caption.StartsWith("PX4 FMU"));
                    if (comPortInfo != null)
                    {
                        // A match on the first pass is not opened: the thread waits 2 s and
                        // rescans, connecting only if a match is still present on the second pass.
                        if (pass == 1)
                        {
                            Thread.Sleep(2000);
                            ++pass;
                            continue;
                        }
                        try
                        {
                        var createAndConnectTask = CreateAndConnectCopterAsync(comPortInfo.Name, comPortInfo.Caption);
                        createAndConnectTask.Wait();
                        Copter = createAndConnectTask.Result;
                        // The handler is attached to every copter created here, including one that
                        // came back unconnected.
                        Copter.PropertyChanged += Copter_PropertyChanged;
                        CopterPortName = comPortInfo.Name;
                        CopterPortCaption = comPortInfo.Caption;
                        // A copter returned unconnected (an I/O error, or the port occupied) is not
                        // found: the scan loop tries again.
                        _copterFound = Copter.IsConnected;
                        if (_copterFound)
                        {
                            CopterConnected?.Invoke(this, EventArgs.Empty);
                        }
                        }
                        catch (Exception e)
                        {
                            _logger.Log(e, Priority.High);
                        }
                        // One connect attempt per call, whether it succeeded or threw;
                        // StartToScanAndConnect decides whether to call again.
                        break;
                    }
                    else
                    {
                        // No matching port: returns with _copterFound still false.
                        break;
                    }
                }
            }
        }

        #endregion
    }
    
}
