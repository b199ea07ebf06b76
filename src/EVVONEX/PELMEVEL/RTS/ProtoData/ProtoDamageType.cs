/*
 * Defines the damage-type proto: an optional category id that is resolved on demand, a
 * damage-table reference and an icon. It also maps type ids to and from bit positions 0 to 31, and
 * the reverse lookup scans the loaded instances.
 */
using System;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("damage_types")]
    public sealed class ProtoDamageType : ProtoBase
    {
        public const int cMaxTypes = 32;

        /// <summary>
        /// This is stored as an id rather than a reference. Category resolves it through the loaded
        /// data on each access, while HasCategory tests only the id itself.
        /// </summary>
        ProtoId mCategoryId = ProtoId.Null;
        public ProtoDamageTable DamageTable;
        public string Icon = string.Empty;

        /// <summary>
        /// Works the same way as for keywords: an index from 0 to 31 is returned as is, and any
        /// other index or a null id gives -1.
        /// </summary>
        public static int GetTypeBitIndex(ProtoId dmgTypeId)
        {
            if (dmgTypeId.IsNull)
                return -1;

            var index = dmgTypeId.Index;
            if (index < 0 || index >= cMaxTypes)
                return -1;

            return index;
        }

        public int TypeBitIndex { get { return GetTypeBitIndex(Id); } }

        public static ProtoDamageType GetProtoDamageKeywordForBitIndex(int index)
        {
            if (index < 0 || index >= cMaxTypes)
                return null;

            foreach (var pd in RTSData.LoadedData.GetProtoInstances<ProtoDamageType>())
            {
                var dkeyword = pd as ProtoDamageType;
                if (dkeyword.Id.Index == index)
                    return dkeyword;
            }

            return null;
        }

        /// <summary>
        /// The cast throws if the id names a proto of another type; a null id yields null.
        /// </summary>
        public ProtoDamageCategory Category { get { return (ProtoDamageCategory)mCategoryId.Proto; } }
        public bool HasCategory { get { return mCategoryId.IsNotNull; } }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            mCategoryId = reader.Read<ProtoId>();
            reader.ReadProtoRef(out DamageTable);
            Icon = reader.ReadStringOrEmpty();
        }
    }
}
