/*
 * Defines the resource prototype, read from binary proto data, and a shared comparer for
 * RTSResource values.
 */
using EVVONEX.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("resources")]
    public sealed class ProtoResource : ProtoBase
    {
        /// <summary>
        /// Holds cMaxResources until Load reads the real type.
        /// </summary>
        RTSResource mResourceType = RTSResource.cMaxResources;

        public FixedPointNumber GrantingMin;
        public FixedPointNumber GrantingMax;
        public FixedPointNumber GrantingStep;

        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public string GiftBacker;

        /// <summary>
        /// Compare subtracts the numeric values, and hashing uses the value cast to byte; the
        /// Comparer property returns one shared instance.
        /// </summary>
        public sealed class ComparerImpl : IComparer<RTSResource>, IEqualityComparer<RTSResource>
        {
            public static readonly ComparerImpl sInstance = new ComparerImpl();
            public ComparerImpl() { }
            public int Compare(RTSResource x, RTSResource y) { return (int)x - (int)y; }
            public bool Equals(RTSResource x, RTSResource y) { return x == y; }
            public int GetHashCode(RTSResource obj) { return ((byte)obj).GetHashCode(); }
        }
        public static ComparerImpl Comparer { get { return ComparerImpl.sInstance; } }

        public RTSResource ResourceType { get { return mResourceType; } }

        /// <summary>
        /// Reads the type, the three granting numbers, the gift backer and the friendly name, in
        /// that fixed order.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            mResourceType = reader.ReadRTSResource();
            GrantingMin = reader.Read(default(FixedPointNumber));
            GrantingMax = reader.Read(default(FixedPointNumber));
            GrantingStep = reader.Read(default(FixedPointNumber));
            GiftBacker = reader.ReadString();

            FriendlyName.Load(reader);
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoResourceReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
