/*
 * Exposes copter commands and messages as async calls. Most methods pass their arguments to
 * DoCommandAsync under a MAV_CMD id, turning booleans into 1 or 0, and return its bool result. The
 * rest fill a MAVLink message struct and hand it to GeneratePacketAsync with no status returned.
 * The file-mode, tell-copter, socket-info and encapsulated-data methods together carry a
 * packet-based file transfer.
 */
using PrireRa.Parameters.Info;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace PrireRa.Copters {
	public partial class PrireraCopter {
		/// <summary>
		/// True sends 1 and false sends 0 as the first command parameter.
		/// </summary>
		public async Task<bool> SetArmStateAsync( bool armit ) => await DoCommandAsync( MAV_CMD.COMPONENT_ARM_DISARM, armit ? 1 : 0 );

		public async Task<bool> SignalPrireraUeAsync( bool isInterrupt ) => await DoCommandAsync( MAV_CMD.PRIRERA_UE, isInterrupt ? 1 : 0 );

		/// <summary>
		/// The arguments fill the command's parameter slots in order.
		/// </summary>
		public async Task<bool> TakeoffAsync() => await DoCommandAsync( MAV_CMD.TAKEOFF, 0, 0, 0, -1 , 0, 0, 15);

		public async Task<bool> SetMotorTestAsync( int motor, MOTOR_TEST_THROTTLE_TYPE thr_type, int throttle, int timeout ) => await DoCommandAsync( MAV_CMD.DO_MOTOR_TEST, motor, ( byte )thr_type, throttle, timeout );

		/// <summary>
		/// Each float goes unchanged into its slot, so the caller must already split size and CRC
		/// into low and high parts.
		/// </summary>
		public async Task<bool> TellCopterAsync( float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float crcLow, float crcHigh ) => await DoCommandAsync( MAV_CMD.TELL_COPTER, filetype, operatecode, packetnumber, filesizelow, filesizehigh, crcLow, crcHigh );

		public async Task<bool> NotifyFileTransMode( float filetransmode ) => await DoCommandAsync( MAV_CMD.FILE_TRANS_MODE, filetransmode, 0, 0, 0, 0, 0, 0 );

		/// <summary>
		/// Unlike SellSocketAsync, every socket-info field comes from the caller.
		/// </summary>
		public async Task SwitchChannelAsync( ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result ) {
			var command = new mavlink_socket_info_t {
                min_packet_num = min_packet_num,
                max_packet_num = max_packet_num,
                last_max_seq = last_max_seq,
                packet_count = packet_count,
                check_result = check_result
			};
			await GeneratePacketAsync( MAVLINK_MSG_ID.SOCKET_INFO, command );
		}

		/// <summary>
		/// Sends fixed socket-info values instead of caller-supplied ones.
		/// </summary>
		public async Task SellSocketAsync() {
			var command = new mavlink_socket_info_t {
                min_packet_num = 0,
                max_packet_num = 0,
                last_max_seq = 1,
                packet_count = 0,
                check_result = 1
			};
			await GeneratePacketAsync( MAVLINK_MSG_ID.SOCKET_INFO, command );
		}

		public async Task SendTransferPacketAsync( byte[] data, ushort seqnr ) {
			// The length is taken before resizing, so len tells the receiver how many of the 125
			// bytes are real: a 40-byte chunk goes out as 125 bytes with len 40. Array.Resize
			// builds a new array and only rebinds the local parameter, so the caller's array stays
			// unchanged.
			byte len = ( byte )data.Length;
			Array.Resize( ref data, 125 );
			var resp = new mavlink_encapsulated_data_t {
				seqnr = seqnr,
				data = data, len = len,
			};
			await GeneratePacketAsync( MAVLINK_MSG_ID.ENCAPSULATED_DATA, resp );
		}

		public async Task GetSeatsInfoAsync() {
			// Sends the struct with every field at its default value.
			await GeneratePacketAsync( MAVLINK_MSG_ID.SEATS_INFO, default( mavlink_seats_info_t ) );
		}

	}
}
