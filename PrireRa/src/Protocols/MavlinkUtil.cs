using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PrireRa.Protocols
{
    /// <summary>
    /// Converts MAVLink message structs to and from their wire payload.
    /// </summary>
    public static class MavlinkUtil
    {
        /// <summary>
        /// Reads a struct from buffer at offset. Bytes past the end of the buffer read as zero.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] buffer, int offset)
        {
            int size = Marshal.SizeOf(typeof(T));
            var payload = new byte[size];
            Array.Copy(buffer, offset, payload, 0, Math.Max(0, Math.Min(size, buffer.Length - offset)));
            var handle = GCHandle.Alloc(payload, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The wire payload of a message struct, little-endian.
        /// </summary>
        public static byte[] StructureToByteArray(object obj)
        {
            int size = Marshal.SizeOf(obj);
            var bytes = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        /// <summary>
        /// The wire payload with every multi-byte field (and every element of a multi-byte array)
        /// in big-endian order.
        /// </summary>
        public static byte[] StructureToByteArrayBigEndian(object obj)
        {
            var bytes = StructureToByteArray(obj);
            foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                int offset = (int)Marshal.OffsetOf(obj.GetType(), field.Name);
                Type type = field.FieldType;
                int count = 1;
                if (type.IsArray)
                {
                    type = type.GetElementType();
                    count = field.GetCustomAttribute<MarshalAsAttribute>()?.SizeConst ?? 0;
                }
                if (type == typeof(string))
                {
                    continue;
                }
                int width = Marshal.SizeOf(type.IsEnum ? Enum.GetUnderlyingType(type) : type);
                for (int i = 0; width > 1 && i < count; i++)
                {
                    Array.Reverse(bytes, offset + i * width, width);
                }
            }
            return bytes;
        }

        /// <summary>
        /// The message id of a message struct (see MAVLink.MAVLINK_MESSAGE_INFO).
        /// </summary>
        public static uint GetPacketMsgId<T>()
        {
            return MAVLink.GetMessageId(typeof(T));
        }
    }
}
