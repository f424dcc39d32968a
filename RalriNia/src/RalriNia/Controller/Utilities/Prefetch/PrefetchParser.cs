using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RalriNia.Controller.Utilities.Prefetch
{
    /// <summary>
    /// Reads the last run time from a Windows prefetch (.pf) file. Since Windows 10 the files are
    /// compressed ("MAM" header, Xpress Huffman), which ntdll unpacks.
    /// </summary>
    public class PrefetchParser
    {
        private const ushort CompressionFormatXpressHuff = 4;

        [DllImport("ntdll.dll")]
        private static extern uint RtlGetCompressionWorkSpaceSize(ushort format, out uint bufferWorkSpaceSize, out uint fragmentWorkSpaceSize);

        [DllImport("ntdll.dll")]
        private static extern uint RtlDecompressBufferEx(ushort format, byte[] uncompressed, int uncompressedSize, byte[] compressed, int compressedSize, out int finalSize, byte[] workSpace);

        /// <returns>The last run time, or null when the file is not a prefetch file it can read.</returns>
        public DateTime? Open(string path)
        {
            byte[] data = File.ReadAllBytes(path);

            if (data.Length > 8 && data[0] == 'M' && data[1] == 'A' && data[2] == 'M')
            {
                var uncompressed = new byte[BitConverter.ToInt32(data, 4)];
                var compressed = new byte[data.Length - 8];
                Array.Copy(data, 8, compressed, 0, compressed.Length);

                RtlGetCompressionWorkSpaceSize(CompressionFormatXpressHuff, out uint workSpaceSize, out _);
                if (RtlDecompressBufferEx(CompressionFormatXpressHuff, uncompressed, uncompressed.Length, compressed, compressed.Length, out _, new byte[workSpaceSize]) != 0)
                    return null;
                data = uncompressed;
            }

            // Header: format version, then "SCCA"; version 17 (XP) keeps the time at 0x78, later ones at 0x80.
            if (data.Length < 0x88 || BitConverter.ToInt32(data, 4) != 0x41434353)
                return null;

            long fileTime = BitConverter.ToInt64(data, BitConverter.ToInt32(data, 0) == 17 ? 0x78 : 0x80);
            return fileTime > 0 ? DateTime.FromFileTime(fileTime) : (DateTime?)null;
        }
    }
}
