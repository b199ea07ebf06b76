using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Damage modifiers by damage keyword, as a damage matrix row stores them. Once marked
    /// read-only (shared proto data) it refuses to load again.
    /// </summary>
    public sealed class DamageKeywordToModifierTable
    {
        private Dictionary<ProtoId, FixedPointNumber> mKeywordModifiers = new Dictionary<ProtoId, FixedPointNumber>(ProtoId.Comparer);

        public bool IsReadOnly { get; set; }

        public void Load(BinaryReader reader)
        {
            if (IsReadOnly)
            {
                BFDebug.Assert("DamageKeywordToModifierTable is read-only");
                return;
            }

            reader.ReadDictionary(out mKeywordModifiers);
        }
    }
}
