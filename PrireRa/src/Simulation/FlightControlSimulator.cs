/*
 * Acts as a simulated flight controller on an IConnection. After Run, a background loop connects,
 * then every 500 ms sends a heartbeat and a GPS message whose position moves 5 units in a random
 * direction each cycle. The position starts from the preset GPS values and can be reset through
 * the Latitude and Longitude setters. Stop only clears a flag, so the loop finishes its current
 * cycle before it ends. Any exception ends the loop without being reported.
 */
using PrireRa.Communication;
using PrireRa.Copters;
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Threading.Tasks;

namespace PrireRa.Simulation
{
    public class FlightControlSimulator
    {
        private readonly mavlink_heartbeat_t _heartbeat = new mavlink_heartbeat_t()
        {
            type = 6,
            autopilot = 0,
            mavlink_version = 3,
        };

        private IConnection _connection;
        private PrireraCopter _prireraCopter;
        /// <summary>
        /// Latitude and longitude are stored as degrees times 10^7, so 23_0000000 reads back as
        /// 23.0 and 11_30000000 as 113.0 in the jitter step below.
        /// </summary>
        private mavlink_gps_raw_int_t _gpsRawInt = new mavlink_gps_raw_int_t()
        {
            alt = 100000000,
            cog = 65535,
            eph = 200,
            epv = 200,
            fix_type = 3,
            lat = 23_0000000,
            lon = 11_30000000,
            satellites_visible = 12,
            time_usec = 1000,
            vel = 500
        };
        private bool _isRunning;
        private Random _random = new Random();
        private bool _shouldRun;

        public FlightControlSimulator(IConnection connection)
        {
            _connection = connection;
            _prireraCopter = new PrireraCopter(connection, true, true) { mavlinkversion = 3 };
            _prireraCopter.PacketReceived += _prireraCopter_PacketReceived;
        }

        public double Latitude
        {
            set
            {
                // Scales degrees by 10^7 and truncates toward zero, so 23.12345678 is stored as
                // 231234567.
                _gpsRawInt.lat = (int)(value * 10000000);
            }
        }

        public double Longitude
        {
            set
            {
                _gpsRawInt.lon = (int)(value * 10000000);
            }
        }

        private void _prireraCopter_PacketReceived(object sender, PrireraCopter.PacketReceivedEventArgs e)
        {
            var packet = e.Packet;
            var messageType = packet[2];
            var sourceSystemId = packet[5];
        }

        public void Run()
        {
            // A second Run while the loop is active returns at once, because _isRunning is cleared
            // only when the background loop exits.
            if (_isRunning)
            {
                return;
            }
            _shouldRun = true;
            _isRunning = true;
            Task.Run(async () =>
            {
                try
                {
                    await _prireraCopter.ConnectAsync().ConfigureAwait(false);
                    // The do-while sends at least one heartbeat and GPS message, even if Stop was
                    // called just after Run.
                    do
                    {
                        await _prireraCopter.SendPacketAsync(_heartbeat).ConfigureAwait(false);

                        // Lat lon jitter
                        {
                            // Converts the stored position back to degrees and moves it by 5
                            // toward a random whole-degree heading from 0 to 359, since the upper
                            // bound of Next is exclusive.
                            var tuple = GeographyUtils.CalcLatLngSomeMetersAway2D(_gpsRawInt.lat / 10000000.0, 
                                _gpsRawInt.lon / 10000000.0, 
                                _random.Next(0, 360), 5);
                            _gpsRawInt.lat = (int)(tuple.Item1 * 10000000);
                            _gpsRawInt.lon = (int)(tuple.Item2 * 10000000);
                        }

                        await _prireraCopter.SendPacketAsync(_gpsRawInt).ConfigureAwait(false);
                        await Task.Delay(500).ConfigureAwait(false);
                    } while (_shouldRun);
                }
                catch (Exception)
                {
                }
                // Reached after Stop or after an exception, so Run can start a new loop again.
                _isRunning = false;
            });
        }

        public void Stop()
        {
            _shouldRun = false;
        }
    }
}
