// Stand-in for the outside BinaryLog converter that EHCopter.GetLog calls: it turns a DataFlash
// binary log (.bin) into the text form, one "NAME, value, value, ..." line per message. Only the
// member that the SDK calls is here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MissionPlanner.Log
{
    public static class BinaryLog
    {
        private const byte Head1 = 0xA3, Head2 = 0x95, FmtType = 128;

        private sealed class Format
        {
            public string Name;
            public int Length;
            public string Types;
        }

        /// <summary>
        /// Converts inputFile to text in outputFile. Bytes that do not start a known message are
        /// skipped; a cancelled token stops the conversion with what was written so far.
        /// </summary>
        public static Task ConvertBin(string inputFile, string outputFile, CancellationTokenSource cts)
        {
            return Task.Run(() =>
            {
                var data = File.ReadAllBytes(inputFile);
                var formats = new Dictionary<byte, Format>
                {
                    [FmtType] = new Format { Name = "FMT", Length = 89, Types = "BBnNZ" },
                };
                using (var writer = new StreamWriter(outputFile, false, Encoding.ASCII))
                {
                    int i = 0;
                    while (i + 3 <= data.Length && cts?.IsCancellationRequested != true)
                    {
                        if (data[i] != Head1 || data[i + 1] != Head2 || !formats.TryGetValue(data[i + 2], out var format)
                            || i + format.Length > data.Length)
                        {
                            i++;
                            continue;
                        }
                        var values = ReadValues(data, i + 3, format.Types);
                        if (data[i + 2] == FmtType)
                        {
                            formats[Convert.ToByte(values[0])] = new Format
                            {
                                Length = Convert.ToInt32(values[1]),
                                Name = (string)values[2],
                                Types = (string)values[3],
                            };
                        }
                        writer.WriteLine(format.Name + ", " + string.Join(", ", values.Select(ToText)));
                        i += format.Length;
                    }
                }
            });
        }

        private static List<object> ReadValues(byte[] data, int offset, string types)
        {
            var values = new List<object>();
            foreach (var type in types)
            {
                switch (type)
                {
                    case 'b': values.Add((sbyte)data[offset]); offset += 1; break;
                    case 'B': case 'M': values.Add(data[offset]); offset += 1; break;
                    case 'h': values.Add(BitConverter.ToInt16(data, offset)); offset += 2; break;
                    case 'H': values.Add(BitConverter.ToUInt16(data, offset)); offset += 2; break;
                    case 'i': values.Add(BitConverter.ToInt32(data, offset)); offset += 4; break;
                    case 'I': values.Add(BitConverter.ToUInt32(data, offset)); offset += 4; break;
                    case 'f': values.Add(BitConverter.ToSingle(data, offset)); offset += 4; break;
                    case 'd': values.Add(BitConverter.ToDouble(data, offset)); offset += 8; break;
                    case 'q': values.Add(BitConverter.ToInt64(data, offset)); offset += 8; break;
                    case 'Q': values.Add(BitConverter.ToUInt64(data, offset)); offset += 8; break;
                    case 'c': values.Add(BitConverter.ToInt16(data, offset) / 100.0); offset += 2; break;
                    case 'C': values.Add(BitConverter.ToUInt16(data, offset) / 100.0); offset += 2; break;
                    case 'e': values.Add(BitConverter.ToInt32(data, offset) / 100.0); offset += 4; break;
                    case 'E': values.Add(BitConverter.ToUInt32(data, offset) / 100.0); offset += 4; break;
                    case 'L': values.Add(BitConverter.ToInt32(data, offset) / 1e7); offset += 4; break;
                    case 'n': values.Add(Text(data, offset, 4)); offset += 4; break;
                    case 'N': values.Add(Text(data, offset, 16)); offset += 16; break;
                    case 'Z': values.Add(Text(data, offset, 64)); offset += 64; break;
                    case 'a':
                        values.Add(string.Join(" ", Enumerable.Range(0, 32).Select(k => BitConverter.ToInt16(data, offset + 2 * k))));
                        offset += 64;
                        break;
                    default: throw new InvalidDataException("Unknown field type '" + type + "'");
                }
            }
            return values;
        }

        private static string Text(byte[] data, int offset, int length)
        {
            return Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');
        }

        private static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
