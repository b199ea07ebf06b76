/*
 * Holds the localized name and description for a tag, read from the stream after the base proto
 * fields.
 */
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName(ProtoDataCategories.TagUx)]
    public sealed class ProtoTagUX : ProtoBase
    {
        /// <summary>
        /// Both names stay Uninitialized until Load fills them.
        /// </summary>
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyDesc = LocalizedString.Uninitialized;

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            // FriendlyName is read before FriendlyDesc, matching the stream order.
            FriendlyName.Load(reader);
            FriendlyDesc.Load(reader);
        }
    }
}
