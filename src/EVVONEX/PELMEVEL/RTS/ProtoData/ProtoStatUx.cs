/*
 * Holds display data for a stat: localized name and tooltip, format strings, an icon and a
 * threshold value. GetStatUX finds the most specific entry for a card, falling back through the
 * card's base card and then to the bare stat name. Load reads the fields in their declared order
 * after the base data.
 */
using System;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName(ProtoDataCategories.StatUx)]
    public sealed class ProtoStatUX : ProtoBase
    {
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyTooltip = LocalizedString.Uninitialized;
        public string ToStringFormat = string.Empty;
        public string Format = string.Empty;

        public string Icon = string.Empty;

        public FixedPointNumber HiddenUnderValue = FixedPointNumber.Zero;

        /// <summary>
        /// Lookups are tried from most to least specific. For stat "Hp" on card "Archer" with base
        /// card "Soldier", it tries "Hp_Archer", then "Hp_Soldier", then "Hp". The result may still
        /// be null if none exist.
        /// </summary>
        public static ProtoStatUX GetStatUX(string stat, ProtoCard protoCard)
        {
            var result = RTSData.LoadedData.GetProtoObject<ProtoStatUX>(
                string.Format("{0}_{1}", stat, protoCard.Id.Name),
                doWarnMissing: true);
            if (result == null)
            {
                if (protoCard.BaseCardId.IsNotNull)
                {
                    result = RTSData.LoadedData.GetProtoObject<ProtoStatUX>(
                        String.Format("{0}_{1}", stat, protoCard.BaseCardId.Name),
                        doWarnMissing: true);
                }
                if (result == null)
                {
                    // This final lookup does not pass doWarnMissing: true, unlike the
                    // card-specific ones.
                    result = RTSData.LoadedData.GetProtoObject<ProtoStatUX>(stat);
                }
            }
            return result;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            FriendlyName.Load(reader);
            FriendlyTooltip.Load(reader);
            ToStringFormat = reader.ReadString();
            Format = reader.ReadString();
            // The icon is read with ReadId, not ReadString.
            Icon = reader.ReadId();
            HiddenUnderValue = reader.Read(default(FixedPointNumber));
        }
    }
}
