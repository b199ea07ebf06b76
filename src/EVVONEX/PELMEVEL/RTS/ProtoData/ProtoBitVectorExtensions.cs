using System.Collections.Generic;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Bit vectors indexed by proto: bit n stands for the proto of a type whose ProtoId.Index is n
    /// (damage types, unit tags).
    /// </summary>
    public static class ProtoBitVectorExtensions
    {
        /// <summary>
        /// The loaded protos of type T whose bits are set, in index order.
        /// </summary>
        public static IEnumerable<T> GetProtosEnumerator<T>(this BitVector32 bits) where T : ProtoBase
        {
            var protos = RTSData.LoadedData.GetProtoInstances<T>();
            foreach (int index in bits.SetBitIndices)
            {
                if (index < protos.Count)
                {
                    yield return (T)protos[index];
                }
            }
        }

        /// <summary>
        /// The names of the T protos whose bits are set, joined by separator; a bit with no loaded
        /// proto is written as its index.
        /// </summary>
        public static string ToString<T>(this BitVector64 bits, string separator) where T : ProtoBase
        {
            var protos = RTSData.LoadedData != null ? RTSData.LoadedData.GetProtoInstances<T>() : new List<ProtoBase>();
            var names = new List<string>();
            foreach (int index in bits.SetBitIndices)
            {
                names.Add(index < protos.Count ? protos[index].Name : index.ToString());
            }
            return string.Join(separator, names);
        }
    }
}
