/*
 * Sends heartbeats, parameter-list requests, raw frames and rally points for the copter. The
 * heartbeat method starts a long-running loop that hands one GCS heartbeat struct to DoWorkForHB
 * until its token is cancelled. SendPacketBytesAsync builds each frame itself and writes it
 * straight to the connection, and every frame it builds advances the shared packetCount.
 */
using System;
using System.Timers;
using System.Threading.Tasks;
using PrireRa.Connections;
using PrireRa.Param;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Subjects;
using System.Collections.Concurrent;
using Log4NetDll;
using Newtonsoft.Json;
using PrireRa.Parameters.Info;
using PrireRa.HWConfig.Info;
using PrireRa.FlightLogs;
using PrireRa.Servers;
using PrireRa.Net.Client;
using PrireRa.Safe;
using PrireRa.Safe.Info;
using System.Threading;

namespace PrireRa.Copters {
	public partial class PrireraCopter : UIOperationDispatcher {
		public async Task ReactiveToHeartbeatRequestAsync( CancellationToken token ) {
			var hb = new mavlink_heartbeat_t {
				type = ( byte )MAV_TYPE.GCS, autopilot = ( byte )MAV_AUTOPILOT.GENERIC
				, mavlink_version = 3
			};
			// StartNew with an async lambda returns a nested task. The await finishes at the
			// lambda's first await, not when the loop ends.
			await Task.Factory.StartNew( async () => {
				var cpt = await CurrentCopter.Torrent;
				do {
					cpt.DoWorkForHB( hb );
				} while ( !token.IsCancellationRequested );
			}, TaskCreationOptions.LongRunning );
		}

		public async Task GetParametersListAsync() {
			var req = new mavlink_param_request_list_t { target_system = sysid, target_component = compid };
			await GeneratePacketAsync( MAVLINK_MSG_ID.PARAM_REQUEST_LIST, req );
		}

		public async Task SendPacketBytesAsync<TMavlinkPacket>(byte messageType, TMavlinkPacket indata) where TMavlinkPacket : struct {
			// When not connected, nothing is built or counted and no error is raised.
			if(IsConnected) {
				bool isNewFCS = IsNewFCS;
				// packetCount is read, then incremented, and cast to byte, so the sequence wraps:
				// a count of 256 is sent as 0.
				var data = BuildPacketToSend( isNewFCS, messageType, indata, ( byte )packetCount++, mavlinkversion, MAVLINK_STX );
				try {
					// Write exceptions are swallowed, so the returned task always completes
					// normally.
					await Connection.WriteAsync( data, 0, data.Length );
				} catch { }
			}
		}

		public async Task SetRallyPointAsync( IMission location, byte index, byte count ) {
			// Latitude and longitude are scaled to integer degrees times 10^7, so 47.5 becomes
			// 475000000. Altitude is truncated to a short.
			var command = new mavlink_rally_point_t { 
				target_component=compid,target_system=sysid,
				lat=(int)(location.Latitude*1e7),lng=(int)(location.Longitude*1e7), alt=( short )location.Altitude,
				break_alt=0, land_dir=0, idx=index,count=count,flags=0
			};
			await GeneratePacketAsync( MAVLINK_MSG_ID.RALLY_POINT, command );
		}
	}
}
