/*
 * A marker attribute with no members, for one field or property; uses of it stay in metadata only
 * when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined.
 */
using Diagnostics = System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
[Diagnostics.ConditionalAttribute("UNITY_EDITOR")]
[Diagnostics.ConditionalAttribute("BF_PROTO_RAWDATA_SERIALIZATION")]
[System.AttributeUsage(  System.AttributeTargets.Field | 
                         System.AttributeTargets.Property, 
						 AllowMultiple = false )  ]
public sealed class ProtoShopItemReferenceAttribute : ProtoDataReferenceAttribute
{
}
}
