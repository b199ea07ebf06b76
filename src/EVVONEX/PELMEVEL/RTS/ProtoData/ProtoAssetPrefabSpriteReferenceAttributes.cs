using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Contains Unity3D asset path as a value of field or property.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false )]
    [Conditional( "UNITY_EDITOR" )]
    [Conditional( "BF_PROTO_RAWDATA_SERIALIZATION" )]
    public sealed class ProtoAssetPrefabReferenceAttribute : ProtoAssetReferenceAttribute
    {
    }


    /// <summary>
    /// Contains Unity3D asset Sprite name as a value of field or property.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false )]
    [Conditional( "UNITY_EDITOR" )]
    [Conditional( "BF_PROTO_RAWDATA_SERIALIZATION" )]
    public sealed class ProtoAssetSpriteReferenceAttribute : ProtoAssetReferenceAttribute
    {
    }
}
