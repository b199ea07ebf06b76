/*
 * Loads an economic boost record: how long it lasts, which resources it affects, by how much, and
 * the card it belongs to. Through IProtoAssociatedWithCard it presents itself as a card-linked
 * proto with no upgrade, returning null, zero or ProtoId.Null for every upgrade member. Load reads
 * the fields in stream order after the base record, and turns a semicolon-separated resource
 * string into the ResourcesToAffect list.
 */
using EVVONEX.Core;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;


namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("economic_boost")]
    public class ProtoEconomicBoost : ProtoBase, IProtoAssociatedWithCard
    {
        #region IProtoAssociatedWithCard

        public ProtoCard AssociatedProtoCard { get; set; }
     
        ProtoId IProtoAssociatedWithCard.UpgradeToId { get { return ProtoId.Null; } }
        ProtoResource IProtoAssociatedWithCard.UpgradeResource1 { get { return null; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource1Cost { get { return FixedPointNumber.Zero; } }
        ProtoResource IProtoAssociatedWithCard.UpgradeResource2 { get { return null; } }
        FixedPointNumber IProtoAssociatedWithCard.UpgradeResource2Cost { get { return FixedPointNumber.Zero; } }
        int IProtoAssociatedWithCard.TempleLevelToUpgrade { get { return 0; } }

        #endregion

        public FixedPointNumber Duration;
        public List<RTSResource> ResourcesToAffect = new List<RTSResource>();
        public FixedPointNumber Amount;

        /// <summary>
        /// Raw string read from disk before being properly serialized into a human readable list
        /// </summary>
        private string mResourcesRawString = string.Empty;

        public ProtoEconomicBoost() { }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            Duration = reader.Read(default(FixedPointNumber));

            // The raw text is kept in mResourcesRawString. Each piece between semicolons becomes
            // one entry, appended to whatever the list already holds.
            mResourcesRawString = reader.ReadString();
            string[] splittedString = mResourcesRawString.Split(';');

            for (int i = 0; i < splittedString.Length; i++)
            {
                // Each entry starts as cMaxResources and keeps whatever TryParseEnumOpt writes
                // back. An entry is added even for an empty piece, so an empty string still gives
                // one entry, because Split returns a single empty piece.
                var currentRes = RTSResource.cMaxResources;
                splittedString[i].TryParseEnumOpt(ref currentRes, true);
                ResourcesToAffect.Add(currentRes);
            }

            Amount = reader.Read(default(FixedPointNumber));

            // The card reference is the last field in the stream.
            AssociatedProtoCard = reader.ReadProtoRef<ProtoCard>();
        }
    }

    [Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ProtoBoostReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
