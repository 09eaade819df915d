/*
 * Extracts ZIP archives, or checks them for a file name, using its own reader. ArchiveManager
 * wraps the ZipReader calls and turns any exception into false. ZipReader finds the
 * end-of-central-directory record near the end of the file and reads the central directory into a
 * list of entries. For each entry it seeks to the local header, reads the data, decrypts it with
 * traditional PKWARE encryption if needed, inflates it and writes it under the output folder. One
 * FileStream is shared by every step, so each read depends on the position left by the previous
 * seek or read.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ArchiveDoom
{
    public static class ArchiveManager
    {
        /// <summary>
        /// Returns true only if every entry was extracted. A failure partway leaves the files
        /// already written on disk.
        /// </summary>
        public static bool UnZipFolder(string sPathOut, string sPathFolderZIP, string sPassword)
        {
            try
            {
                ZipReader.ExtractAll(sPathFolderZIP, sPathOut, sPassword);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any error, such as a missing or malformed archive, reports false, the same as a name
        /// that is absent.
        /// </summary>
        public static bool IsFileInZipFolder(string sFileName, string sPathFolderZIP, string sPassword)
        {
            try
            {
                return ZipReader.ContainsFile(sPathFolderZIP, sFileName, sPassword);
            }
            catch
            {
                return false;
            }
        }
    }

    internal static class ZipReader
    {
        /// <summary>
        /// Standard ZIP record signatures, compared against little-endian uint reads.
        /// </summary>
        private const uint SIG_LOCAL = 0x04034B50;
        private const uint SIG_CENTRAL = 0x02014B50;
        private const uint SIG_EOCD = 0x06054B50;
        /// <summary>
        /// Bit 0 of the general-purpose flags marks an entry as encrypted.
        /// </summary>
        private const int FLAG_ENCRYPTED = 0x0001;

        /// <summary>
        /// Entries are extracted in central directory order. The first exception stops all later
        /// entries.
        /// </summary>
        public static void ExtractAll(string zipPath, string outputDir, string password = null)
        {
            using (var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var entries = ReadCentralDirectory(fs);
                foreach (var entry in entries)
                    ExtractEntry(fs, entry, outputDir, password);
            }
        }

        /// <summary>
        /// The comparison is case-insensitive and uses the full stored name including folders, so
        /// "docs/a.txt" does not match "a.txt". The password is not used here.
        /// </summary>
        public static bool ContainsFile(string zipPath, string fileName, string password = null)
        {
            using (var fs = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var entries = ReadCentralDirectory(fs);
                foreach (var entry in entries)
                    if (string.Equals(entry.Name, fileName, StringComparison.OrdinalIgnoreCase))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Values copied from one central directory record. The sizes, flags and CRC used for
        /// extraction come from here, not from the local header.
        /// </summary>
        private class CentralEntry
        {
            public string Name;
            public uint CompressedSize;
            public uint UncompressedSize;
            public ushort Compression;
            public ushort Flags;
            public uint Crc32;
            /// <summary>
            /// Absolute position of the entry's local header from the start of the stream.
            /// </summary>
            public uint LocalHeaderOffset;
            /// <summary>
            /// Used only as the fallback value in the password check.
            /// </summary>
            public ushort LastModTime;
        }

        private static List<CentralEntry> ReadCentralDirectory(Stream fs)
        {
            long eocdOffset = FindEocd(fs);

            // Skips the signature and the disk-number and per-disk count fields. Only the total
            // entry count and the directory offset are kept.
            fs.Seek(eocdOffset, SeekOrigin.Begin);
            var br = new BinaryReader(fs, Encoding.UTF8, leaveOpen: true);
            br.ReadUInt32(); // sig
            br.ReadUInt16();
            br.ReadUInt16();
            br.ReadUInt16();
            ushort totalEntries = br.ReadUInt16();
            br.ReadUInt32();
            uint cdOffset = br.ReadUInt32();

            fs.Seek(cdOffset, SeekOrigin.Begin);
            var result = new List<CentralEntry>();
            for (int i = 0; i < totalEntries; i++)
            {
                uint sig = br.ReadUInt32();
                // A wrong signature ends the loop early and returns the entries read so far
                // instead of throwing.
                if (sig != SIG_CENTRAL) break;
                br.ReadUInt16(); // version made by
                br.ReadUInt16(); // version needed
                ushort flags = br.ReadUInt16();
                ushort compression = br.ReadUInt16();
                ushort lastModTime = br.ReadUInt16();
                br.ReadUInt16(); // last mod date
                uint crc32 = br.ReadUInt32();
                uint compSize = br.ReadUInt32();
                uint uncompSize = br.ReadUInt32();
                ushort nameLen = br.ReadUInt16();
                ushort extraLen = br.ReadUInt16();
                ushort commentLen = br.ReadUInt16();
                br.ReadUInt16(); // disk start
                br.ReadUInt16(); // internal attrs
                br.ReadUInt32(); // external attrs
                uint localOffset = br.ReadUInt32();

                // Extra and comment fields are skipped by their lengths so the next record starts
                // right after them.
                byte[] nameBytes = br.ReadBytes(nameLen);
                br.ReadBytes(extraLen);
                br.ReadBytes(commentLen);

                // Names are decoded as UTF-8 whatever the flags say.
                string name = Encoding.UTF8.GetString(nameBytes);
                result.Add(new CentralEntry
                {
                    Name = name,
                    CompressedSize = compSize,
                    UncompressedSize = uncompSize,
                    Compression = compression,
                    Flags = flags,
                    Crc32 = crc32,
                    LocalHeaderOffset = localOffset,
                    LastModTime = lastModTime
                });
            }
            return result;
        }

        private static long FindEocd(Stream fs)
        {
            // Scans at most the last 65557 bytes, or the whole file if it is shorter.
            long searchStart = Math.Max(0, fs.Length - 65557);
            fs.Seek(searchStart, SeekOrigin.Begin);
            byte[] buf = new byte[fs.Length - searchStart];
            fs.Read(buf, 0, buf.Length);

            // Starts 22 bytes before the end and moves backward, so the match closest to the end
            // of the file is returned.
            for (long i = buf.Length - 22; i >= 0; i--)
            {
                if (BinaryPrimitives.ReadUInt32LittleEndian(buf.AsSpan((int)i)) == SIG_EOCD)
                    return searchStart + i;
            }
            throw new InvalidDataException("Brak rekordu EOCD – to nie jest plik ZIP.");
        }

        /// <summary>
        /// Names ending in a slash are folder entries. Nothing is written for them, and their
        /// folders are created later as parents of files.
        /// </summary>
        private static void ExtractEntry(Stream fs, CentralEntry entry, string outputDir, string password)
        {
            // katalog
            if (entry.Name.EndsWith("/") || entry.Name.EndsWith("\\"))
                return;

            fs.Seek(entry.LocalHeaderOffset, SeekOrigin.Begin);
            var br = new BinaryReader(fs, Encoding.UTF8, leaveOpen: true);

            uint sig = br.ReadUInt32();
            if (sig != SIG_LOCAL)
                throw new InvalidDataException("Zły nagłówek lokalny ZIP.");

            br.ReadUInt16(); // version
            br.ReadUInt16(); // flags (copy)
            br.ReadUInt16(); // compression
            br.ReadUInt16(); // time
            br.ReadUInt16(); // date
            br.ReadUInt32(); // crc32
            br.ReadUInt32(); // compSize
            br.ReadUInt32(); // uncompSize
            // The local name and extra lengths can differ from the central ones. They are used
            // here so that the stream ends exactly at the start of the entry data, where the reads
            // below begin.
            ushort nameLen = br.ReadUInt16();
            ushort extraLen = br.ReadUInt16();
            br.ReadBytes(nameLen + extraLen);

            bool encrypted = (entry.Flags & FLAG_ENCRYPTED) != 0;
            byte[] rawData;

            uint compSize = entry.CompressedSize;

            if (encrypted)
            {
                if (string.IsNullOrEmpty(password))
                    throw new InvalidOperationException($"Plik '{entry.Name}' jest zaszyfrowany – brak hasła.");
                // DecryptPkware reads from the current position, so it depends on the local header
                // having been skipped just above.
                rawData = DecryptPkware(fs, compSize, password, entry.Crc32, entry.LastModTime);
            }
            else
            {
                rawData = new byte[compSize];
                fs.Read(rawData, 0, (int)compSize);
            }

            byte[] decompressed = Decompress(rawData, entry.Compression, (int)entry.UncompressedSize);

            string outPath = Path.Combine(outputDir,
                entry.Name.Replace('/', Path.DirectorySeparatorChar));
            // Containment check: the full path must start with the output folder plus a separator.
            // For example, with outputDir "out" an entry "../x.txt" resolves beside "out" and is
            // rejected before anything is written. The separator stops "out2" from passing as
            // inside "out".
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(outputDir) ? "." : outputDir);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            outPath = Path.GetFullPath(outPath);
            if (!outPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException($"Wpis '{entry.Name}' wskazuje poza folder docelowy.");
            string parentDir = Path.GetDirectoryName(outPath);
            if (!string.IsNullOrEmpty(parentDir))
                Directory.CreateDirectory(parentDir);

            File.WriteAllBytes(outPath, decompressed);
        }

        private static byte[] Decompress(byte[] data, ushort method, int uncompressedSize)
        {
            // Only methods 0 and 8 are handled. The expected size only presizes the output buffer
            // and does not limit it.
            switch (method)
            {
                case 0: // stored
                    return data;

                case 8: // deflate
                    using (var input = new MemoryStream(data))
                    using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
                    using (var output = new MemoryStream(uncompressedSize))
                    {
                        deflate.CopyTo(output);
                        return output.ToArray();
                    }

                default:
                    throw new NotSupportedException($"Nieobsługiwana metoda kompresji ZIP: {method}.");
            }
        }

        private static byte[] DecryptPkware(Stream fs, uint compSize, string password,
                                            uint crc32, ushort lastModTime)
        {
            // The key state changes with every byte decrypted, so the 12-byte header must be
            // processed before the data, in stream order.
            uint[] keys = InitKeys(password);

            byte[] header = new byte[12];
            fs.Read(header, 0, 12);
            for (int i = 0; i < 12; i++)
                header[i] = DecryptByte(keys, header[i]);

            byte expectedCheck = (byte)((crc32 >> 24) & 0xFF);
            byte altCheck = (byte)((lastModTime >> 8) & 0xFF);
            // The last decrypted header byte must equal the high byte of either the CRC or the
            // modification time. Otherwise the password is rejected before any data is read.
            if (header[11] != expectedCheck && header[11] != altCheck)
                throw new InvalidOperationException("Nieprawidłowe hasło ZIP.");

            // The compressed size includes the 12-byte encryption header. For example, compSize
            // 112 leaves 100 bytes of payload.
            int encSize = (int)compSize - 12;
            byte[] enc = new byte[encSize];
            fs.Read(enc, 0, encSize);

            byte[] dec = new byte[encSize];
            for (int i = 0; i < encSize; i++)
                dec[i] = DecryptByte(keys, enc[i]);

            return dec;
        }

        private static uint[] InitKeys(string password)
        {
            uint[] keys = { 0x12345678, 0x23456789, 0x34567890 };
            // Each char is cast to byte, so only its low 8 bits count. For example, U+0105
            // contributes 0x05.
            foreach (char c in password)
                UpdateKeys(keys, (byte)c);
            return keys;
        }

        private static byte DecryptByte(uint[] keys, byte cipherByte)
        {
            // The keystream byte is the low 8 bits of (temp * (temp ^ 1)) >> 8, taken by the byte
            // cast. The key update is fed the plaintext, not the ciphertext.
            uint temp = keys[2] | 2;
            byte plain = (byte)(cipherByte ^ ((temp * (temp ^ 1u)) >> 8));
            UpdateKeys(keys, plain);
            return plain;
        }

        private static void UpdateKeys(uint[] keys, byte b)
        {
            // Order matters: keys[1] uses the new keys[0], and keys[2] uses the new keys[1]. The
            // uint arithmetic wraps modulo 2^32.
            keys[0] = Crc32Update(keys[0], b);
            keys[1] = (keys[1] + (keys[0] & 0xFF)) * 134775813 + 1;
            keys[2] = Crc32Update(keys[2], (byte)(keys[1] >> 24));
        }

        private static readonly uint[] Crc32Table = BuildCrc32Table();

        /// <summary>
        /// Table for the reflected CRC-32 polynomial, built once when the class is initialized.
        /// </summary>
        private static uint[] BuildCrc32Table()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int j = 0; j < 8; j++)
                    crc = ((crc & 1u) != 0) ? 0xEDB88320u ^ (crc >> 1) : (crc >> 1);
                table[i] = crc;
            }
            return table;
        }

        /// <summary>
        /// One table-driven CRC step. It is used here only to mix the cipher keys, never to verify
        /// extracted data.
        /// </summary>
        private static uint Crc32Update(uint crc, byte b)
            => (crc >> 8) ^ Crc32Table[(crc ^ b) & 0xFF];
    }
}
