/*
 * Declares the ability effect tag prototype and a lookup from a tag name to that tag's Id.Index,
 * which yields -1 for an empty name or an unknown tag. It also declares a marker attribute for
 * fields that reference such tags.
 */
using System;
using System.Diagnostics;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("ability_effect_tags")]
    public sealed class ProtoAbilityEffectTag : ProtoBase
    {
        public const int cMaxTags = 32;

        public ProtoAbilityEffectTag()
        {
        }

        internal static void InitializeForNewProtoData()
        {
        }

        /// <summary>
        /// assertOnFailure affects only the empty-name case; an unknown name returns -1 without
        /// asserting.
        /// </summary>
        static int FromString(string tagName, bool assertOnFailure = false)
        {
            if (String.IsNullOrEmpty(tagName))
            {
                if (assertOnFailure)
                    BFDebug.Assert("!string.IsNullOrEmpty(tagName)");
                return -1;
            }
            var tag = RTSData.LoadedData.GetProtoObject<ProtoAbilityEffectTag>(tagName);

            // null results, for optional things (such as when specifying effect tags).
            return tag != null ? tag.Id.Index : -1;
        }

        /// <summary>
        /// Instance wrapper that exposes the private static lookup.
        /// </summary>
        public int INTERNAL_FromString(string tagName, bool assertOnFailure = false)
        {
            return FromString(tagName, assertOnFailure);
        }
    }

    /// <summary>
    /// The attribute is applied only where UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is
    /// defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAbilityEffectTagReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
