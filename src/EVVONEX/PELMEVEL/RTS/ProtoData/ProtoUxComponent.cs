/*
 * Maps string keys to prefab locations for one UX component proto, filled from a binary stream.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    [ProtoDataCategoryName("ux_components")]
    public sealed class ProtoUxComponent : ProtoBase
    {
        private Dictionary<string, PrefabLocation> mKeyToPrefabLocation = new Dictionary<string, PrefabLocation>();

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // Entries are read as a string key followed by a PrefabLocation and are added into the
            // existing dictionary instance.
            reader.ReadDictionary<string, PrefabLocation>(delegate (BinaryReader r) {
                    return r.ReadString();
                }, delegate (BinaryReader r) {
                    return r.Read<PrefabLocation>(new PrefabLocation());
                }, this.mKeyToPrefabLocation, null);
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers change this proto's data.
        /// </summary>
        public Dictionary<string, PrefabLocation> KeyToPrefabLocation
        {
            get
            {
                return this.mKeyToPrefabLocation;
            }
        }
    }
}
