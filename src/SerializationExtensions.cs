/*
 * Extension methods that turn integers, times, strings, collections, dictionaries, version stamps
 * and prototype references into compact binary form and back. Integers use variable-length 7-bit
 * groups, low bits first, with bit 0x80 of each byte marking that more bytes follow. The Stream
 * and byte[] overloads use a signed form in which bit 0x40 of the final byte carries the sign. The
 * BinaryWriter and BinaryReader overloads instead treat signed values as their unsigned bit
 * pattern, so bytes from one family cannot be read by the other. Composite writers emit a count
 * through WriteCount followed by the elements, and each Read must be called in the same order as
 * its matching Write so that fields line up. Readers that are handed an existing list, set or
 * dictionary clear and refill that instance rather than allocating a new one.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public static class SerializationExtensions
{
    /// <summary>
    /// Bit 6 of an encoded byte. In the final byte of a signed value it stands for all the bits
    /// above it, so the writer can stop early and the reader knows whether to fill the upper bits
    /// with ones.
    /// </summary>
    const byte c7BitIntSign = 0x40;

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedInt32(this Stream s, Int32 value)
    {
        // Writes a signed value in 7-bit groups, low group first, and returns the number of bytes
        // written. The loop ends once the shifted remainder is only sign extension of the byte
        // just produced: remainder 0 with bit 0x40 clear, or remainder -1 with bit 0x40 set.
        // Example: -1 gives 0x7F alone, while 64 gives 0xC0 0x00, because 0x40 on its own would
        // read back as negative.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            // The arithmetic shift keeps the sign, so a negative remainder settles at -1 rather
            // than 0, which is what the second stop test relies on.
            value >>= 7;
            if ((value == 0 && ((b & c7BitIntSign) == 0)) || ((value == -1) && ((b & c7BitIntSign) == c7BitIntSign)))
            {
                flag = false;
            }
            else
                b |= 0x80;

            s.WriteByte(b);
            ++count;
        }

        return count;
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedInt64(this Stream s, Int64 value)
    {
        // Same signed scheme as the Int32 Stream writer, widened to 64 bits. Each pass consumes
        // seven bits until only sign bits remain, so at most ten bytes are produced.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if ((value == 0 && ((b & c7BitIntSign) == 0)) || ((value == -1) && ((b & c7BitIntSign) == c7BitIntSign)))
            {
                flag = false;
            }
            else
                b |= 0x80;

            s.WriteByte(b);
            ++count;
        }

        return count;
    }


    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedUInt32(this Stream s, UInt32 value)
    {
        // Unsigned 7-bit groups. The continuation bit 0x80 is set whenever bits remain, so 0
        // becomes a single 0x00 and 300 becomes 0xAC 0x02 (0x2C plus 0x80, then 2). Returns the
        // byte count, which is at most five.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if (value != 0)
                b |= 0x80;
            else
                flag = false;

            s.WriteByte(b);
            ++count;
        }
        return count;
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedUInt64(this Stream s, UInt64 value)
    {
        // Unsigned 64-bit counterpart of the UInt32 Stream writer, producing up to ten bytes and
        // returning the count.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if (value != 0)
                b |= 0x80;
            else
                flag = false;

            s.WriteByte(b);
            ++count;
        }
        return count;
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedInt32(this byte[] buffer, int value, int offset = 0)
    {
        // Writes the same signed bytes as the Stream overload into buffer, starting at offset, and
        // returns how many were written. The caller must leave room for up to five bytes, since
        // the array index is the only bound check.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if ((value == 0 && ((b & c7BitIntSign) == 0)) || ((value == -1) && ((b & c7BitIntSign) == c7BitIntSign)))
            {
                flag = false;
            }
            else
                b |= 0x80;

            buffer[offset + count++] = b;
        }

        return count;
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static int Write7BitEncodedInt64(this byte[] buffer, Int64 value, int offset = 0)
    {
        // 64-bit version of the byte[] signed writer. It needs up to ten free bytes from offset
        // onward.
        bool flag = true;
        int count = 0;
        while (flag)
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if ((value == 0 && ((b & c7BitIntSign) == 0)) || ((value == -1) && ((b & c7BitIntSign) == c7BitIntSign)))
            {
                flag = false;
            }
            else
                b |= 0x80;

            buffer[offset + count++] = b;
        }

        return count;
    }


    /// <summary>
    /// 读取7位整数 
    /// </summary>
    public static Int32 Read7BitEncodedInt32(this Stream s)
    {
        // Rebuilds a value from the signed Stream/byte[] encoding by OR-ing each 7-bit group in at
        // an increasing shift, until a byte without 0x80 arrives.
        Int32 value = 0;
        int shift = 0;
        while (true)
        {
            // Once 32 bits have been consumed, a further group cannot fit. This is reported
            // through BFDebug.Assert before the next byte is read.
            if (shift >= 32)
                BFDebug.Assert("invalid 7bit int32");
            int read = s.ReadByte();
            // Stream.ReadByte returns a negative result at end of data. That result is turned into
            // EndOfStreamException, so a truncated value is never returned half built.
            if (read < 0)
                throw new EndOfStreamException();
            byte b = (byte)read;
            value |= (Int32)(b & 0x7f) << shift;
            shift += 7;

            if ((b & 0x80) == 0)
            {
                // Sign extension: if the last group's 0x40 bit is set and bits remain above shift,
                // those bits are filled with ones. Example: the single byte 0x7F gives value 0x7F
                // and shift 7, then OR with -(1 << 7) = ...FF80 yields -1. Once shift reaches 32,
                // the groups already cover every bit.
                if (shift < 32 && ((b & c7BitIntSign) == c7BitIntSign))
                {
                    value |= (-(1 << shift));
                }

                break;
            }
        }
        return value;
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static Int64 Read7BitEncodedInt64(this Stream s)
    {
        // 64-bit version of the signed Stream reader. It reads the form produced by the Int64
        // Stream and byte[] writers.
        Int64 value = 0;
        int shift = 0;
        while (true)
        {
            if (shift >= 64)
                BFDebug.Assert("invalid 7bit int64");
            int read = s.ReadByte();
            if (read < 0)
                throw new EndOfStreamException();
            byte b = (byte)read;
            value |= ((Int64)(b & 0x7f) << shift);
            shift += 7;

            if ((b & 0x80) == 0)
            {
                // -(1L << shift) uses a long shift, so a final group sitting above bit 31 still
                // extends correctly.
                if (shift < 64 && ((b & c7BitIntSign) == c7BitIntSign))
                {
                    value |= (-(1L << shift));
                }
                break;
            }
        }
        return value;
    }


    /// <summary>
    /// 读取7位整数 
    /// </summary>
    public static UInt32 Read7BitEncodedUInt32(this Stream s)
    {
        // Reads the unsigned form written by the UInt32 Stream writer. There is no sign step; the
        // last byte is simply the one lacking 0x80.
        UInt32 value = 0;
        int shift = 0;
        while (true)
        {
            if (shift >= 32)
                BFDebug.Assert("invalid 7bit uint32");
            int read = s.ReadByte();
            if (read < 0)
                throw new EndOfStreamException();
            byte b = (byte)read;
            value |= (UInt32)(b & 0x7f) << shift;
            shift += 7;

            if ((b & 0x80) == 0)
                break;
        }
        return value;
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static UInt64 Read7BitEncodedUInt64(this Stream s)
    {
        // Unsigned 64-bit reader pairing with the UInt64 Stream writer. Like the others, it throws
        // EndOfStreamException on truncated input.
        UInt64 value = 0;
        int shift = 0;
        while (true)
        {
            if (shift >= 64)
                BFDebug.Assert("invalid 7bit uint64");
            int read = s.ReadByte();
            if (read < 0)
                throw new EndOfStreamException();
            byte b = (byte)read;
            value |= ((UInt64)(b & 0x7f) << shift);
            shift += 7;

            if ((b & 0x80) == 0)
                break;
        }
        return value;
    }


    /// <summary>
    /// 读取7位整数 
    /// </summary>
    public static Int32 Read7BitEncodedInt32(this byte[] buffer, int offset = 0)
    {
        // Decodes the signed form from buffer at offset, with the same sign-extension rule as the
        // Stream reader. There is no length guard and no end check beyond the array's own index
        // exception.
        Int32 value = 0;
        int shift = 0;
        int nBytes = 0;
        while (true)
        {
            byte b = buffer[offset + nBytes++];
            value |= (Int32)(b & 0x7f) << shift;
            shift += 7;

            if ((b & 0x80) == 0)
            {
                if (shift < 32 && ((b & c7BitIntSign) == c7BitIntSign))
                {
                    value |= (-(1 << shift));
                }
                break;
            }
        }
        return value;
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static Int64 Read7BitEncodedInt64(this byte[] buffer, int offset = 0)
    {
        // 64-bit signed decode from a byte array. The long shift in the sign step covers groups
        // above bit 31.
        Int64 value = 0;
        int shift = 0;
        int nBytes = 0;
        while (true)
        {
            byte b = buffer[offset + nBytes++];
            value |= ((Int64)(b & 0x7f) << shift);
            shift += 7;

            if ((b & 0x80) == 0)
            {
                if (shift < 64 && ((b & c7BitIntSign) == c7BitIntSign))
                {
                    value |= (-(1L << shift));
                }

                break;
            }
        }
        return value;
    }



    /// <summary>
    /// 写入正整数
    /// </summary>
    public static void WritePositiveInt32(this BinaryWriter writer, int value)
    {
        // Zero passes the check, so the accepted range is 0 and up. The value is then written as
        // unsigned 7-bit groups: 127 fits in one byte and 128 takes two (0x80 0x01).
        if (value < 0)
            BFDebug.Assert("Value isn't positive: " + value);

        Write7BitEncodedUInt32(writer, (UInt32)value);
    }

    /// <summary>
    /// 读取正整数
    /// </summary>
    public static int ReadPositiveInt32(this BinaryReader reader)
    {
        // Reverses WritePositiveInt32 by reading unsigned groups and casting back to int.
        return (int)Read7BitEncodedUInt32(reader);
    }


    /// <summary>
    /// 64-bit form of WritePositiveInt32. Non-negative values are written as unsigned groups, up to
    /// ten bytes.
    /// </summary>
    public static void WritePositiveInt64(this BinaryWriter writer, Int64 value)
    {
        if (value < 0)
            BFDebug.Assert("Value isn't positive: " + value);

        Write7BitEncodedUInt64(writer, (UInt64)value);
    }
    public static Int64 ReadPositiveInt64(this BinaryReader reader)
    {
        return (Int64)Read7BitEncodedUInt64(reader);
    }


    /// <summary>
    /// 写入正整数
    /// </summary>
    public static void WriteCount(this BinaryWriter writer, int count)
    {
        // Counts go through the BinaryWriter signed writer, which reuses the unsigned bit pattern,
        // so for non-negative counts the bytes match WritePositiveInt32. Every collection writer
        // here starts with this call, and every collection reader starts with ReadCount.
        Write7BitEncodedInt32(writer, count);
    }
    /// <summary>
    /// 读取正整数
    /// </summary>
    public static int ReadCount(this BinaryReader reader)
    {
        return Read7BitEncodedInt32(reader);
    }


    /// <summary>
    /// 写入正整数
    /// </summary>
    public static void WriteNoneOrPositiveInt32(this BinaryWriter writer, int value)
    {
        // Shifts the range -1..int.MaxValue up by one so that the marker -1 costs a single 0x00
        // byte. For example, 5 is stored as 0x06.
        if (value < -1)
            BFDebug.Assert("Value isn't -1 or positive: " + value);

        Write7BitEncodedUInt32(writer, (UInt32)(value + 1));
    }

    /// <summary>
    /// 读取正整数
    /// </summary>
    public static int ReadNoneOrPositiveInt32(this BinaryReader reader)
    {
        // Undoes the +1 shift, so a stored 0x00 reads back as -1.
        return (int)Read7BitEncodedUInt32(reader) - 1;
    }


    /// <summary>
    /// 64-bit form of the -1-or-non-negative encoding, using the same +1 shift.
    /// </summary>
    public static void WriteNoneOrPositiveInt64(this BinaryWriter writer, Int64 value)
    {
        if (value < -1)
            BFDebug.Assert("Value isn't -1 or positive: " + value);

        Write7BitEncodedUInt64(writer, (UInt64)(value + 1));
    }
    public static Int64 ReadNoneOrPositiveInt64(this BinaryReader reader)
    {
        return (Int64)Read7BitEncodedUInt64(reader) - 1;
    }


    public static void Write(this BinaryWriter writer, DateTime dt)
    {
        // Normalising to UTC before taking ticks means ReadDateTime, which tags its result as Utc,
        // returns the same instant. ToUniversalTime treats a value of kind Unspecified as local
        // time.
        dt = dt.ToUniversalTime();
        Write7BitEncodedInt64(writer, dt.Ticks);
    }

    public static void Write(this BinaryWriter writer, TimeSpan ts)
    {
        // Ticks may be negative. Through the unsigned cast in Write7BitEncodedInt64, a negative
        // span takes the full ten bytes.
        Write7BitEncodedInt64(writer, ts.Ticks);
    }

    public static void WriteNullable<T>(this BinaryWriter writer, T item) where T : class, IStreamSerializable
    {
        // A leading bool marks presence. ReadNullable<T> reads it back and only then creates and
        // loads an instance.
        writer.Write(item != null);
        if (item != null)
            item.Save(writer);
    }

    public static void Write<T>(this BinaryWriter writer, T item) where T : IStreamSerializable
    {
        // The item writes its own fields, so the layout is whatever its Save produces. Read<T> is
        // the matching reader.
        item.Save(writer);
    }

    public static void WriteList<T>(this BinaryWriter writer, IList<T> list) where T : IStreamSerializable
    {
        // Writes the count, then each element's own Save, in list order. ReadList<T> rebuilds the
        // elements through Read<T> in the same order.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            list[i].Save(writer);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<string> list)
    {
        // Strings go through BinaryWriter.Write(string), which length-prefixes each one and
        // rejects null elements. WriteIdList is the variant that flags nulls.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.Write(list[i]);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<int> list)
    {
        // Elements are fixed four-byte ints, not 7-bit groups. WritePositiveInt32List is the
        // compact form for non-negative values and needs its own reader.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.Write(list[i]);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<Int64> list)
    {
        // Elements are fixed eight-byte longs, read back by ReadList(List<Int64>).
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.Write(list[i]);
        }
    }

    public static void WritePositiveInt32List(this BinaryWriter writer, List<int> list)
    {
        // Count first, then each element as unsigned 7-bit groups. Every element must be zero or
        // more, and ReadPositiveInt32List reads them back.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.WritePositiveInt32(list[i]);
        }
    }


    public static void WriteSet(this BinaryWriter writer, HashSet<int> set)
    {
        // Elements follow the set's enumeration order, so equal sets may produce different bytes.
        // The reader adds them back into a set, so the order carries no meaning.
        writer.WriteCount(set.Count);

        var e = set.GetEnumerator();
        while (e.MoveNext())
        {
            writer.Write(e.Current);
        }
    }

    public static void WriteSet(this BinaryWriter writer, HashSet<ProtoId> set)
    {
        // Each ProtoId is written by its own Save, in enumeration order after the count.
        writer.WriteCount(set.Count);

        var e = set.GetEnumerator();
        while (e.MoveNext())
        {
            writer.Write<ProtoId>(e.Current);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<float> list)
    {
        // Elements are four-byte singles, matching ReadList(List<float>).
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.Write(list[i]);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<bool> list)
    {
        // Each bool takes one byte.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.Write(list[i]);
        }
    }

    public static void WriteList(this BinaryWriter writer, List<BitSet> list, bool useRle = false)
    {
        // Each BitSet saves itself with run-length encoding off, matching ReadList for BitSet,
        // which also loads with it off.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.WriteBitSet(list[i], false);
        }
    }

    public static void WriteIdList(this BinaryWriter writer, List<string> list)
    {
        // Each id carries a presence flag through WriteId, so null entries survive the round trip.
        writer.WriteCount(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            writer.WriteId(list[i]);
        }
    }

    public static void WriteBitSet(this BinaryWriter writer, BitSet bitset, bool useRle = false)
    {
        // The BitSet chooses its own layout. The same useRle value must be given to ReadBitSet.
        bitset.Save(writer, useRle);
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static void Write7BitEncodedUInt32(this BinaryWriter writer, UInt32 value)
    {
        // Same unsigned grouping as the Stream writer, but written as a do-while so that 0 still
        // emits one 0x00 byte. Nothing is returned.
        do
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if (value != 0)
                b |= 0x80;

            writer.Write(b);
        } while (value != 0);
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static void Write7BitEncodedUInt64(this BinaryWriter writer, UInt64 value)
    {
        // 64-bit BinaryWriter form of the unsigned grouping, up to ten bytes.
        do
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            if (value != 0)
                b |= 0x80;

            writer.Write(b);
        } while (value != 0);
    }

    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static void Write7BitEncodedInt32(this BinaryWriter writer, int value)
    {
        // No sign handling: the value is reinterpreted as unsigned, so -1 becomes 0xFFFFFFFF and
        // takes five bytes, FF FF FF FF 0F, where the Stream writer emits a single 0x7F.
        Write7BitEncodedUInt32(writer, (UInt32)value);
    }
    /// <summary>
    /// 写入7位整数
    /// </summary>
    public static void Write7BitEncodedInt64(this BinaryWriter writer, Int64 value)
    {
        // Reinterprets the long as unsigned, so any negative value takes ten bytes.
        Write7BitEncodedUInt64(writer, (UInt64)value);
    }

    /// <summary>
    /// 可空的bool值，取值为null,true,false
    /// </summary>
    public static bool WriteNullable(this BinaryWriter writer, bool? nullable)
    {
        // Writes at most two bools: presence, then the value. The return value tells the caller
        // whether the value itself was written.
        writer.Write(nullable.HasValue);
        if (nullable.HasValue)
        {
            writer.Write(nullable.Value);
        }
        return nullable.HasValue;
    }

    /// <summary>
    /// 读取DateTime
    /// </summary>
    public static DateTime ReadDateTime(this BinaryReader reader)
    {
        // Ticks are read through the unsigned-pattern reader that matches Write(DateTime), and the
        // result is tagged as UTC.
        Int64 tick = Read7BitEncodedInt64(reader);
        DateTime dt = new DateTime(tick, DateTimeKind.Utc);
        return dt;
    }

    /// <summary>
    /// 读取TimeSpan
    /// </summary>
    public static TimeSpan ReadTimeSpan(this BinaryReader reader)
    {
        // The cast in Read7BitEncodedInt64 restores negative tick counts written by
        // Write(TimeSpan).
        Int64 tick = Read7BitEncodedInt64(reader);
        return new TimeSpan(tick);
    }

    /// <summary>
    /// 读取GameTime
    /// </summary>
    public static TimeSpan ReadGameTime(this BinaryReader reader)
    {
        // Game time shares the TimeSpan layout.
        return reader.ReadTimeSpan();
    }

    /// <summary>
    /// 读取List，并复用list对象
    /// </summary>
    public static List<T> ReadList<T>(this BinaryReader reader, List<T> list = null) where T : IStreamSerializable, new()
    {
        // When a list is passed in, it is cleared, its capacity is set to count and it is
        // refilled, so the same instance is returned. Every element is a fresh T created by
        // Read<T>.
        int count = reader.ReadCount();
        if (list == null)
            list = new List<T>(count);
        else
        {
            list.Clear();
            // Capacity is set only after Clear, because it may not drop below Count.
            list.Capacity = count;
        }

        for (int i = 0; i < count; i++)
        {
            list.Add(reader.Read<T>());
        }

        return list;
    }

    public static List<T> ReadList<T>(this BinaryReader reader, Func<BinaryReader, T> createFunc, List<T> list = null) where T : IStreamSerializable
    {
        // Without a factory nothing is read: the given list, possibly null, comes back unchanged
        // and the reader stays where it was.
        if (createFunc == null)
        {
            BFDebug.Assert("createFunc != null");
            return list;
        }

        int count = reader.ReadCount();
        if (list == null)
            list = new List<T>(count);
        else
        {
            list.Clear();
            list.Capacity = count;
        }

        for (int i = 0; i < count; i++)
        {
            // The factory receives the reader, so any bytes it reads come before those read by
            // Load for the same element.
            T item = createFunc(reader);
            item.Load(reader);
            list.Add(item);
        }

        return list;
    }


    public static T[] ReadArray<T>(this BinaryReader reader, int minLength = 0) where T : IStreamSerializable, new()
    {
        // The array length is the larger of the stored count and minLength, and slots past the
        // stored items hold default. Example: count 2 and minLength 5 give five slots, the last
        // three default.
        int count = reader.ReadCount();
        T[] array = new T[Math.Max(count, minLength)];
        int i = 0;
        for (; i < count; i++)
        {
            array[i] = reader.Read<T>();
        }
        while (i < minLength)
        {
            array[i++] = default(T);
        }

        return array;
    }

    public static List<string> ReadList(this BinaryReader reader, List<string> list)
    {
        // Unlike ReadList<T>, a newly created list here starts without a capacity hint. In both
        // cases the list is then cleared, sized to count and filled.
        if (list == null)
            list = new List<string>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            list.Add(reader.ReadString());
        }

        return list;
    }

    public static List<int> ReadList(this BinaryReader reader, List<int> list)
    {
        if (list == null)
            list = new List<int>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Reads fixed four-byte ints, matching WriteList(List<int>).
            list.Add(reader.ReadInt32());
        }
        return list;
    }

    public static List<Int64> ReadList(this BinaryReader reader, List<Int64> list)
    {
        if (list == null)
            list = new List<Int64>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Reads fixed eight-byte longs, matching WriteList(List<Int64>).
            list.Add(reader.ReadInt64());
        }
        return list;
    }

    public static List<int> ReadPositiveInt32List(this BinaryReader reader, List<int> list)
    {
        if (list == null)
            list = new List<int>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Each element is read as unsigned 7-bit groups, pairing with WritePositiveInt32List.
            list.Add(reader.ReadPositiveInt32());
        }
        return list;
    }

    public static HashSet<int> ReadSet(this BinaryReader reader, HashSet<int> set)
    {
        if (set == null)
            set = new HashSet<int>();

        // Any duplicates in the data collapse on Add, leaving fewer entries than count.
        int count = reader.ReadCount();
        set.Clear();
        for (int i = 0; i < count; i++)
        {
            int val = reader.ReadInt32();
            set.Add(val);
        }
        return set;
    }

    public static HashSet<ProtoId> ReadSet(this BinaryReader reader, HashSet<ProtoId> set)
    {
        if (set == null)
        {
            set = new HashSet<ProtoId>();
        }

        int count = reader.ReadCount();
        set.Clear();
        for (int i = 0; i < count; i++)
        {
            // Each ProtoId is read through Read<T>, so every entry is a newly loaded value.
            ProtoId val = reader.Read<ProtoId>();
            set.Add(val);
        }

        return set;
    }

    public static List<float> ReadList(this BinaryReader reader, List<float> list)
    {
        if (list == null)
            list = new List<float>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Reads four-byte singles, matching WriteList(List<float>).
            list.Add(reader.ReadSingle());
        }

        return list;
    }

    public static List<bool> ReadList(this BinaryReader reader, List<bool> list)
    {
        if (list == null)
            list = new List<bool>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Reads one byte per bool.
            list.Add(reader.ReadBoolean());
        }

        return list;
    }

    public static List<BitSet> ReadList(this BinaryReader reader, List<BitSet> list, bool useRle = false)
    {
        if (list == null)
            list = new List<BitSet>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // A fresh BitSet per entry, loaded with run-length encoding off to match WriteList for
            // BitSet.
            BitSet bitset = new BitSet();
            reader.ReadBitSet(bitset, false);
            list.Add(bitset);
        }

        return list;
    }

    public static List<string> ReadIdList(this BinaryReader reader, List<string> list)
    {
        if (list == null)
            list = new List<string>();

        int count = reader.ReadCount();
        list.Clear();
        list.Capacity = count;
        for (int i = 0; i < count; i++)
        {
            // Each entry goes through ReadId, so a false presence flag yields a null element.
            list.Add(reader.ReadId());
        }

        return list;
    }

    public static BitSet ReadBitSet(this BinaryReader reader, BitSet bitset, bool useRle = false)
    {
        // Loads into the caller's instance and returns it, so bitset must not be null.
        bitset.Load(reader, useRle);
        return bitset;
    }

    /// <summary>
    /// 读取对象，item为空时会被new
    /// </summary>
    public static T Read<T>(this BinaryReader reader, T item = default(T)) where T : IStreamSerializable, new()
    {
        // For value types the null test is never true, so the copy passed in is loaded and
        // returned. For reference types, a supplied instance is filled in place.
        if (item == null)
            item = new T();
        item.Load(reader);
        return item;
    }

    /// <summary>
    /// 读取null对象
    /// </summary>
    public static T ReadNullable<T>(this BinaryReader reader, out T item) where T : class, IStreamSerializable, new()
    {
        // Reads the presence flag written by WriteNullable. The result goes both to the out
        // parameter and to the return value, and is null when absent.
        bool hasValue = reader.ReadBoolean();
        if (hasValue)
        {
            item = new T();
            item.Load(reader);
        }
        else
            item = default(T);
        return item;
    }

    /// <summary>
    /// 读取7位整数 
    /// </summary>
    public static UInt32 Read7BitEncodedUInt32(this BinaryReader reader)
    {
        UInt32 value = 0;
        int nBytes = 0;
        byte b;
        do
        {
            // Five groups cover 35 bits, enough for 32. A sixth continuation byte is reported
            // through BFDebug.Assert.
            if (nBytes >= 5)
                BFDebug.Assert("invalid 7bit uint32");
            b = reader.ReadByte();
            // Each byte's low seven bits land at nBytes*7, so 0xAC 0x02 gives 0x2C + (2 << 7) =
            // 300.
            value |= (UInt32)(b & 0x7f) << (nBytes * 7);
            ++nBytes;
        } while ((b & 0x80) != 0);

        return value;
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static UInt64 Read7BitEncodedUInt64(this BinaryReader reader)
    {
        UInt64 value = 0;
        int nBytes = 0;
        byte b;
        do
        {
            // Ten groups cover 70 bits, enough for 64. An eleventh byte is reported through
            // BFDebug.Assert.
            if (nBytes >= 10)
                BFDebug.Assert("invalid 7bit uint64");
            b = reader.ReadByte();
            value |= ((UInt64)(b & 0x7f) << (nBytes * 7));
            ++nBytes;
        } while ((b & 0x80) != 0);

        return value;
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static Int32 Read7BitEncodedInt32(this BinaryReader reader)
    {
        // The cast restores the signed value from the bit pattern written by
        // Write7BitEncodedInt32, so FF FF FF FF 0F reads back as -1.
        return (Int32)reader.Read7BitEncodedUInt32();
    }

    /// <summary>
    /// 读取7位整数
    /// </summary>
    public static Int64 Read7BitEncodedInt64(this BinaryReader reader)
    {
        // Casts the unsigned 64-bit pattern back to a signed long, reversing
        // Write7BitEncodedInt64.
        return (Int64)reader.Read7BitEncodedUInt64();
    }

    /// <summary>
    /// 可空的bool值，取值为null,true,false
    /// </summary>
    /// <returns>有值时返回该值，无值返回false</returns>
    public static bool ReadNullable(this BinaryReader reader, out bool? nullable)
    {
        nullable = null;
        bool hasValue = reader.ReadBoolean();
        if (hasValue == false)
            return false;

        bool value = reader.ReadBoolean();
        nullable = value;
        return value;
    }


    public static void WriteDictionary<TKey, TValue>(this BinaryWriter writer, Dictionary<TKey, TValue> dic, Action<BinaryWriter, TKey> writeKey, Action<BinaryWriter, TValue> writeValue)
    {
        // A null dictionary is written as count 0, so it reads back as an empty dictionary, not
        // null.
        writer.WriteCount(dic != null ? dic.Count : 0);
        if (dic == null) return;

        // Pairs follow the dictionary's enumeration order. The delegates decide the format of each
        // key and value, so ReadDictionary must be given readers that consume exactly those bytes.
        using (var itor = dic.GetEnumerator())
        {
            while (itor.MoveNext())
            {
                writeKey(writer, itor.Current.Key);
                writeValue(writer, itor.Current.Value);
            }
        }
    }

    public static Dictionary<TKey, TValue> ReadDictionary<TKey, TValue>(this BinaryReader reader, Func<BinaryReader, TKey> readKey, Func<BinaryReader, TValue> readValue, Dictionary<TKey, TValue> dic = null, IEqualityComparer<TKey> keyComparer = null)
    {
        // A supplied dictionary is cleared and keeps its own comparer, so keyComparer matters only
        // when a new dictionary is created, sized for count.
        int count = reader.ReadCount();
        if (dic == null)
        {
            if (keyComparer == null)
                dic = new Dictionary<TKey, TValue>(count);
            else
                dic = new Dictionary<TKey, TValue>(count, keyComparer);
        }
        else
            dic.Clear();

        for (int i = 0; i < count; i++)
        {
            TKey key = readKey(reader);
            TValue val = readValue(reader);
            // Indexer assignment lets a repeated key overwrite the earlier value instead of
            // throwing, as Add would.
            dic[key] = val;
        }

        return dic;
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<string, int> dic)
    {
        // Keys are length-prefixed strings and values are 7-bit groups. The out overload below
        // reads the same pair.
        writer.WriteDictionary(dic, delegate (BinaryWriter w, string k) { w.Write(k); }, delegate (BinaryWriter w, int v) { w.Write7BitEncodedInt32(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<string, int> dic)
    {
        dic = reader.ReadDictionary(r => r.ReadString(), r => r.Read7BitEncodedInt32());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<string, string> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, string k) { w.Write(k); }, delegate (BinaryWriter w, string v) { w.Write(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<string, string> dic)
    {
        dic = reader.ReadDictionary(r => r.ReadString(), r => r.ReadString());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<string, List<string>> dic)
    {
        // Each value list is written by WriteList(List<string>), and the reader builds a new list
        // for every key.
        writer.WriteDictionary(dic, (w, k) => { w.Write(k); }, (w, v) => { w.WriteList(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<string, List<string>> dic)
    {
        dic = reader.ReadDictionary(r => r.ReadString(), r =>
        {
            var temp = new List<string>();
            return r.ReadList(temp);
        });
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<string, Int64> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, string k) { w.Write(k); }, delegate (BinaryWriter w, Int64 v) { w.Write7BitEncodedInt64(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<string, Int64> dic)
    {
        dic = reader.ReadDictionary(r => r.ReadString(), r => r.Read7BitEncodedInt64());
    }


    public static void WriteDictionary(this BinaryWriter writer, Dictionary<int, int> dic)
    {
        // Both keys and values use the BinaryWriter 7-bit form, so negative entries take five
        // bytes each.
        writer.WriteDictionary(dic, delegate (BinaryWriter w, int k) { w.Write7BitEncodedInt32(k); }, delegate (BinaryWriter w, int v) { w.Write7BitEncodedInt32(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<int, int> dic)
    {
        dic = reader.ReadDictionary(r => r.Read7BitEncodedInt32(), r => r.Read7BitEncodedInt32());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<ProtoId, int> dic)
    {
        // ProtoId keys are written by their own Save, and values as 7-bit groups.
        writer.WriteDictionary(dic, delegate (BinaryWriter w, ProtoId k) { w.Write<ProtoId>(k); }, delegate (BinaryWriter w, int v) { w.Write7BitEncodedInt32(v); });
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<ProtoId, FixedPointNumber> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, ProtoId k) { w.Write<ProtoId>(k); }, delegate (BinaryWriter w, FixedPointNumber v) { w.Write<FixedPointNumber>(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<ProtoId, FixedPointNumber> dic)
    {
        // Dictionaries keyed by ProtoId are rebuilt with ProtoId.Comparer deciding key equality.
        dic = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.Read<FixedPointNumber>(), null, ProtoId.Comparer);
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<ProtoId, int> dic)
    {
        dic = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.Read7BitEncodedInt32(), null, ProtoId.Comparer);
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<ProtoId, string> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, ProtoId k) { w.Write<ProtoId>(k); }, delegate (BinaryWriter w, string v) { w.Write(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<ProtoId, string> dic)
    {
        dic = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.ReadString(), null, ProtoId.Comparer);
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<int, ProtoId> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, int k) { w.Write7BitEncodedInt32(k); }, (w, v) => { w.Write<ProtoId>(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<int, ProtoId> dic)
    {
        // This reader uses the default comparer, because here ProtoId is the value rather than the
        // key.
        dic = reader.ReadDictionary(r => r.Read7BitEncodedInt32(), r => r.Read<ProtoId>());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<ProtoId, DateTime> dic)
    {
        // DateTime values are stored as UTC ticks through Write(DateTime).
        writer.WriteDictionary(dic, (w, k) => { w.Write<ProtoId>(k); }, (w, v) => { w.Write(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<ProtoId, DateTime> dic)
    {
        dic = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.ReadDateTime(), null, ProtoId.Comparer);
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<int, DateTime> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, int k) { w.Write7BitEncodedInt32(k); }, (w, v) => { w.Write(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<int, DateTime> dic)
    {
        dic = reader.ReadDictionary(r => r.Read7BitEncodedInt32(), r => r.ReadDateTime());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<string, FixedPointNumber> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, string k) { w.Write(k); }, delegate (BinaryWriter w, FixedPointNumber v) { w.Write<FixedPointNumber>(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<string, FixedPointNumber> dic)
    {
        dic = reader.ReadDictionary(r => r.ReadString(), r => r.Read<FixedPointNumber>());
    }

    public static void WriteDictionary(this BinaryWriter writer, Dictionary<ProtoId, ProtoId> dic)
    {
        writer.WriteDictionary(dic, delegate (BinaryWriter w, ProtoId k) { w.Write<ProtoId>(k); }, delegate (BinaryWriter w, ProtoId v) { w.Write<ProtoId>(v); });
    }

    public static void ReadDictionary(this BinaryReader reader, out Dictionary<ProtoId, ProtoId> dic)
    {
        dic = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.Read<ProtoId>(), null, ProtoId.Comparer);
    }

    public static void WriteVersion(this BinaryWriter writer, int version)
    {
        // Versions must lie in 1..65535 and are stored in a fixed two-byte field. Zero and
        // anything larger throw here rather than being truncated.
        if (version <= 0 || version > ushort.MaxValue)
            throw new InvalidOperationException("Invalid version number: " + version);

        writer.Write((ushort)version);
    }

    public static ushort ReadVersion(this BinaryReader reader, ushort expectedVersion, string errorMsg = null)
    {
        // Accepts any stored version up to expectedVersion, older ones included, and returns it so
        // the caller can branch on the layout. A newer version throws InvalidVersionException,
        // with errorMsg replacing the default text. Example: stored 4 with expected 3 gives
        // "InvalidVersion 4 > 3".
        ushort versionId = reader.ReadUInt16();
        if (versionId > expectedVersion)
        {
            var errMsg = string.Format("InvalidVersion {0} > {1}", versionId, expectedVersion);
            throw new InvalidVersionException(errorMsg ?? errMsg);
        }

        return versionId;
    }

    public static ushort ReadVersionRange(this BinaryReader reader, ushort minVersion, ushort maxVersion, string errorMsg = null)
    {
        // Both bounds are inclusive, so stored values from minVersion through maxVersion are
        // returned.
        ushort versionId = reader.ReadUInt16();
        if (versionId < minVersion || versionId > maxVersion)
        {
            var errMsg = string.Format("InvalidVersion {0}", versionId);
            throw new InvalidVersionException(errorMsg ?? errMsg);
        }

        return versionId;
    }

    public static byte[] ToByteArray(this string str)
    {
        // Treats the string as Base64 text and decodes it, the inverse of ToBase64String. It does
        // not encode the characters themselves.
        return Convert.FromBase64String(str);
    }

    public static string ToBase64String(this byte[] bytes)
    {
        return Convert.ToBase64String(bytes);
    }

    public static void Write(this BinaryWriter writer, RTSResource rsrc)
    {
        // Stored as one byte and cast back on read, so only enum values 0..255 round trip.
        writer.Write((byte)rsrc);
    }

    public static RTSResource ReadRTSResource(this BinaryReader reader)
    {
        return (RTSResource)reader.ReadByte();
    }

    public static void WriteNullableString(this BinaryWriter writer, string str)
    {
        // A flag, then the string. Null survives the round trip, and an empty string is stored as
        // a present empty value.
        bool valid = str != null;
        writer.Write(valid);
        if (valid)
            writer.Write(str);
    }

    public static string ReadNullableString(this BinaryReader reader)
    {
        bool valid = reader.ReadBoolean();
        string str = null;
        if (valid)
            str = reader.ReadString();
        return str;
    }

    public static void WriteStringOrEmpty(this BinaryWriter writer, string str)
    {
        // Null and empty both store only a false flag, and ReadStringOrEmpty returns string.Empty
        // for it, so null comes back as empty.
        bool valid = !string.IsNullOrEmpty(str);
        writer.Write(valid);
        if (valid)
            writer.Write(str);
    }

    public static string ReadStringOrEmpty(this BinaryReader reader)
    {
        bool valid = reader.ReadBoolean();
        if (valid)
            return reader.ReadString();
        return string.Empty;
    }

    public static void WriteId(this BinaryWriter writer, string id)
    {
        // Same layout as WriteNullableString, so either reader can read the other's bytes.
        bool valid = id != null;
        writer.Write(valid);
        if (valid)
            writer.Write(id);
    }

    public static string ReadId(this BinaryReader reader)
    {
        bool valid = reader.ReadBoolean();
        string id = null;
        if (valid)
            id = reader.ReadString();
        return id;
    }

    public static void WriteProtoRef<T>(this BinaryWriter writer, T protoRef) where T : ProtoBase
    {
        // Only the id is written, and a null reference is stored as ProtoId.Null. The prototype is
        // looked up again through the id on read.
        ProtoId id = protoRef != null ? protoRef.Id : ProtoId.Null;
        id.Save(writer);
    }

    public static T ReadProtoRef<T>(this BinaryReader reader) where T : ProtoBase
    {
        // The id is loaded before the cast, so its bytes are consumed even if the cast fails. An
        // InvalidCastException is replaced by one naming the stored prototype type and T.
        ProtoId id = new ProtoId();
        id.Load(reader);
        try
        {
            return (T)id.Proto;
        }
        catch (InvalidCastException)
        {
            throw new InvalidCastException(string.Format("Cannot convert from {0} to {1}", id.ProtoType, typeof(T)));
        }
    }

    public static T ReadProtoRef<T>(this BinaryReader reader, out T proto) where T : ProtoBase
    {
        ProtoId id = new ProtoId();
        id.Load(reader);
        try
        {
            // Assigns the out parameter and returns the same reference.
            proto = (T)id.Proto;
        }
        catch (InvalidCastException)
        {
            throw new InvalidCastException(string.Format("Cannot convert from {0} to {1}", id.ProtoType, typeof(T)));
        }

        return proto;
    }
}
