// Part of the stand-in for the outside px4uploader library (see Uploader.cs): reads a .px4
// firmware file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Web.Script.Serialization;

namespace px4uploader
{
    /// <summary>
    /// A .px4 firmware file: JSON whose "image" is the base64 of the zlib-compressed image, with
    /// "image_size" and "board_id" beside it.
    /// </summary>
    public class Firmware
    {
        /// <summary>The image, padded with 0xFF to a multiple of four bytes.</summary>
        internal byte[] Image { get; private set; }

        internal int BoardId { get; private set; }

        /// <summary>Reads the file; throws when it is missing or not a .px4 firmware.</summary>
        public static Firmware ProcessFirmware(string path)
        {
            var json = (Dictionary<string, object>)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }
                .DeserializeObject(File.ReadAllText(path));
            var compressed = Convert.FromBase64String((string)json["image"]);
            var size = Convert.ToInt32(json["image_size"]);
            var image = new byte[(size + 3) / 4 * 4];
            // A zlib stream is a two-byte header, deflate data and a checksum; DeflateStream reads
            // the deflate data.
            using (var deflate = new DeflateStream(new MemoryStream(compressed, 2, compressed.Length - 2), CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < size && (n = deflate.Read(image, read, size - read)) > 0)
                {
                    read += n;
                }
                if (read != size)
                {
                    throw new InvalidDataException("The image is shorter than image_size.");
                }
            }
            for (var i = size; i < image.Length; i++)
            {
                image[i] = 0xFF;
            }
            return new Firmware { Image = image, BoardId = Convert.ToInt32(json["board_id"]) };
        }
    }
}
