// Stands in for the maker's data tool: the wire forms of the game's SerializationExtensions
// (7-bit integers, counts, optional strings, versions, time spans) and of LocalizedString's ids,
// written here so the tool builds on the core types alone.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ProtoDataTool
{
    public static class Wire
    {
        /// <summary>
        /// The data file version the loader expects (ProtoDatabase.cDataVersion).
        /// </summary>
        public const ushort cDataVersion = 1;

        /// <summary>
        /// Seven bits a byte, low group first, high bit set while more follow; negative values
        /// go through as their unsigned bits (Write7BitEncodedInt32).
        /// </summary>
        public static void Int(BinaryWriter writer, int value)
        {
            uint bits = (uint)value;
            while (bits >= 0x80)
            {
                writer.Write((byte)(bits | 0x80));
                bits >>= 7;
            }
            writer.Write((byte)bits);
        }

        public static void Long(BinaryWriter writer, long value)
        {
            ulong bits = (ulong)value;
            while (bits >= 0x80)
            {
                writer.Write((byte)(bits | 0x80));
                bits >>= 7;
            }
            writer.Write((byte)bits);
        }

        /// <summary>
        /// -1 (none) or a positive value, stored plus one (WriteNoneOrPositiveInt32).
        /// </summary>
        public static void NoneOrPositive(BinaryWriter writer, int value)
        {
            Int(writer, value + 1);
        }

        /// <summary>
        /// A flag, then the string when it is not empty (WriteStringOrEmpty).
        /// </summary>
        public static void StringOrEmpty(BinaryWriter writer, string value)
        {
            bool valid = !string.IsNullOrEmpty(value);
            writer.Write(valid);
            if (valid)
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// A flag, then the string when it is not null (WriteId).
        /// </summary>
        public static void Id(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        public static void Version(BinaryWriter writer, int version)
        {
            if (version <= 0 || version > ushort.MaxValue)
            {
                throw new InvalidOperationException("Invalid version number: " + version);
            }
            writer.Write((ushort)version);
        }

        public static void TimeSpan(BinaryWriter writer, TimeSpan value)
        {
            Long(writer, value.Ticks);
        }

        /// <summary>
        /// A text's string id: the first four bytes of the MD5 of its UTF-8 form
        /// (LocalizedString.ComputeHash).
        /// </summary>
        public static int StringId(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), 0);
            }
        }
    }
}
