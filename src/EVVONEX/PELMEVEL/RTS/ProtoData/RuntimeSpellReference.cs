/*
 * Value type pairing a spell prototype with a star count. It is written as a proto reference
 * followed by an encoded star count.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public struct RuntimeSpellReference : IStreamSerializable
    {
        public ProtoSpell Spell;
        public int Stars;

        public RuntimeSpellReference(ProtoSpell spell, int stars = 1)
        {
            Spell = spell;
            Stars = stars;
        }

        /// <summary>
        /// Only Spell decides nullness, so Stars plays no part.
        /// </summary>
        public bool IsNull { get { return Spell == null; } }
        public bool IsNotNull { get { return Spell != null; } }

        public void Save(BinaryWriter writer)
        {
            writer.WriteProtoRef(Spell);
            // Stars is cast to uint for encoding and cast back to int on load.
            writer.Write7BitEncodedUInt32((uint)Stars);
        }

        public void Load(BinaryReader reader)
        {
            reader.ReadProtoRef(out Spell);
            Stars = (int)reader.Read7BitEncodedUInt32();
        }

        /// <summary>
        /// Unlike the constructor's default of 1 star, Null carries 0 stars.
        /// </summary>
        public static RuntimeSpellReference Null { get { return new RuntimeSpellReference(null, 0); } }
    }
}
