using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// ReadList with the list first and the item creator second, as ProtoSkillLevel calls it.
/// </summary>
public static class SerializationListExtensions
{
    /// <summary>
    /// Reads a count, then that many items, each made by createFunc and then loaded; the list is
    /// cleared first.
    /// </summary>
    public static List<T> ReadList<T>(this BinaryReader reader, List<T> list, Func<BinaryReader, T> createFunc) where T : IStreamSerializable
    {
        return reader.ReadList(createFunc, list);
    }
}
