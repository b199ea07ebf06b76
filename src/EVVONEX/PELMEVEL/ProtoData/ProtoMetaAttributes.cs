using System;
using UnityEngine;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.ProtoData
{
    #region Meta Attributes for Access Control
    // ==========================
    /// <summary>
    /// Reports that the ProtoData member has a valid data in all Authority Sources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public class ProtoRequiresDataInAllSourcesAttribute : System.Attribute
    { }
    // ==========================
    
    // ==========================
    /// <summary>
    /// Defines which ProtoAcceptedSources this ProtoData may load from.
    /// This attribute is inherited by derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public class ProtoAcceptedSourcesAttribute : System.Attribute
    {
        /// <summary>
        /// Derived class constructor call so they may define their own BitVector32 settings.
        /// </summary>
        protected ProtoAcceptedSourcesAttribute() { }

        /// <summary>
        /// This ProtoData loads only from one of the acceptable sources.
        /// </summary>
        /// <param name="sources">Zero or more soources this ProtoData may load from.</param>
        public ProtoAcceptedSourcesAttribute(params ProtoAcceptedSource[] sources)
        {
            // The Conditional attributes on this class mean the attribute is emitted into metadata
            // only when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined where it is
            // applied; otherwise reflection finds nothing.
            BitVector32 flags = new BitVector32();
            foreach (ProtoAcceptedSource source in sources)
            {
                // BitVector32's int indexer takes a bit position, not a mask, so each source's
                // numeric value is its bit. An empty list leaves all flags
                // clear.
                flags[(int)source] = true;
            }
            // The setter is protected so the specialized subclasses can set their fixed masks
            // without going through the params constructor.
            AcceptedSourcesFlags = flags;
        }

        /// <summary>
        /// Returns the bit flags configured for this ProtoData. 
        /// This may be updated on attribute instantiation by overriding this property.
        /// </summary>
        public BitVector32 AcceptedSourcesFlags { get; protected set; }
    }


    // ==========================
    /// <summary>
    /// Defines that this ProtoData may only load from CRF. This is a specialized ProtoAcceptedSourcesAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAcceptsCrfOnlyAttribute : ProtoAcceptedSourcesAttribute
    {
        /// <summary>
        /// Defines that this ProtoData may only load from CRF. This is a specialized ProtoAcceptedSourcesAttribute.
        /// </summary>
        public ProtoAcceptsCrfOnlyAttribute() 
        {
            // Same mask approach as the params constructor, with only Crf set.
            BitVector32 flags = new BitVector32();
            flags[(int)ProtoAcceptedSource.Crf] = true;
            AcceptedSourcesFlags = flags;
        }
    }


    // ==========================
    /// <summary>
    /// Defines that this ProtoData may only load from JSON. This is a specialized ProtoAcceptedSourcesAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAcceptsJsonOnlyAttribute : ProtoAcceptedSourcesAttribute
    {
        /// <summary>
        /// Defines that this ProtoData may only load from JSON. This is a specialized ProtoAcceptedSourcesAttribute.
        /// </summary>
        public ProtoAcceptsJsonOnlyAttribute() 
        {
            // Only the Json mask is set.
            BitVector32 flags = new BitVector32();
            flags[(int)ProtoAcceptedSource.Json] = true;
            AcceptedSourcesFlags = flags;
        }
    }

    // ==========================
    /// <summary>
    /// Defines that this ProtoData may load from CRF or JSON. This is a specialized ProtoAcceptedSourcesAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAcceptsCrfOrJsonAttribute : ProtoAcceptedSourcesAttribute
    {
        /// <summary>
        /// Defines that this ProtoData may load from CRF or JSON. This is a specialized ProtoAcceptedSourcesAttribute.
        /// </summary>
        public ProtoAcceptsCrfOrJsonAttribute() 
        {
            BitVector32 flags = new BitVector32();
            // Both bits are set, one per source.
            flags[(int)ProtoAcceptedSource.Crf] = true;
            flags[(int)ProtoAcceptedSource.Json] = true;
            AcceptedSourcesFlags = flags;
        }
    }
    // ==========================


    // ==========================
    /// <summary>
    /// Defines which source is the authority for this ProtoData.
    /// This attribute inherits to derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public class ProtoAuthoritySourceAttribute : System.Attribute
    {
        /// <summary>
        /// Creates the attribute definition for ProtoData authority source.
        /// </summary>
        public ProtoAuthoritySourceAttribute(ProtoAcceptedSource authoritySource)
        {
            // The private setter makes the source fixed once the attribute is built; the Crf and
            // Json subclasses pass a constant through this constructor.
            AuthoritySource = authoritySource;
        }

        /// <summary>
        /// Returns the record's configured authority source.
        /// </summary>
        public ProtoAcceptedSource AuthoritySource { get; private set; }
    }

    /// <summary>
    /// Defines that the CRF is the authority source for this ProtoData. 
    /// This is a specialized ProtoAuthoritySourceAttribute. 
    /// This attribute inherits to derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAuthoritySourceIsCrfAttribute : ProtoAuthoritySourceAttribute
    {
        /// <summary>
        /// Creates the attribute definition for ProtoData authority source.
        /// </summary>
        public ProtoAuthoritySourceIsCrfAttribute()
            : base(ProtoAcceptedSource.Crf) { }
    }

    /// <summary>
    /// Defines that the JSON is the authority source for this ProtoData. 
    /// This is a specialized ProtoAuthoritySourceAttribute. 
    /// This attribute inherits to derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoAuthoritySourceIsJsonAttribute : ProtoAuthoritySourceAttribute
    {
        /// <summary>
        /// Creates the attribute definition for ProtoData authority source.
        /// </summary>
        public ProtoAuthoritySourceIsJsonAttribute()
            : base(ProtoAcceptedSource.Json) { }
    }
    // ==========================

    #endregion

}
