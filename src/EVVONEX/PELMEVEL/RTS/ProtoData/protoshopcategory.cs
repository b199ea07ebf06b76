/*
 * Defines the shop category prototype, read from binary proto data. Static accessors find
 * well-known categories by name in the loaded data and cache their ids. Load fills the
 * per-category fields, while the static ids come from RTSData.LoadedData on first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("shop_category")]
    public sealed class ProtoShopCategory : ProtoBase
    {
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public LocalizedString FriendlyDesc = LocalizedString.Uninitialized;
        public string HintCharacterIcon = string.Empty;

        /// <summary>
        /// Holds int.MaxValue until Load reads the stored priority.
        /// </summary>
        public int Priority = int.MaxValue;
        public bool Hidden;

        /// <summary>
        /// Fields are read in stored order: both localized strings, the 7-bit encoded priority, the
        /// hidden flag, then the hint icon.
        /// </summary>
        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            FriendlyName.Load(reader);
            FriendlyDesc.Load(reader);
            Priority = reader.Read7BitEncodedInt32();
            Hidden = reader.ReadBoolean();
            HintCharacterIcon = reader.ReadString();
        }

        /// <summary>
        /// Looks the category up by name on first access and caches its id, asking again while the
        /// cached id is still null. The accessors below follow the same pattern with their own
        /// names.
        /// </summary>
        public static ProtoId BoostCategory
        {
            get
            {
                if (mBoostCategory.IsNull)
                {
                    mBoostCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("boosts").Id;
                }
                return mBoostCategory;
            }
        }

        public static ProtoId SpecialsCategory
        {
            get
            {
                if (mSpecialsCategory.IsNull)
                {
                    mSpecialsCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("specials").Id;
                }
                return mSpecialsCategory;
            }
        }

        public static ProtoId ResourcesCategory
        {
            get
            {
                if (mResourcesCategory.IsNull)
                {
                    mResourcesCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("resources").Id;
                }
                return mResourcesCategory;
            }
        }

        public static ProtoId SocialCategory
        {
            get
            {
                if (mSocialCategory.IsNull)
                {
                    mSocialCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("rotating_shop").Id;
                }
                return mSocialCategory;
            }
        }

        public static ProtoId GiftsCategory
        {
            get
            {
                if (mGiftsCategory.IsNull)
                {
                    mGiftsCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("gifts").Id;
                }
                return mGiftsCategory;
            }
        }

        public static ProtoId GemsCategory
        {
            get
            {
                if (mGemsCategory.IsNull)
                {
                    mGemsCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("gems").Id;
                }
                return mGemsCategory;
            }
        }

        public static ProtoId CardPacksCategory
        {
            get
            {
                if (mCardPacksCategory.IsNull)
                {
                    mCardPacksCategory = RTSData.LoadedData.GetProtoObject<ProtoShopCategory>("cardpacks").Id;
                }
                return mCardPacksCategory;
            }
        }

        /// <summary>
        /// These cached ids are static and private. Nothing in this class resets them, so an id
        /// found once is kept even if RTSData.LoadedData changes later.
        /// </summary>
        static ProtoId mBoostCategory;
        static ProtoId mSpecialsCategory;
        static ProtoId mResourcesCategory;
        static ProtoId mSocialCategory;
        static ProtoId mGiftsCategory;
        static ProtoId mGemsCategory;
        static ProtoId mCardPacksCategory;
    }

    /// <summary>
    /// Like the other reference attributes, it is only kept in metadata when UNITY_EDITOR or
    /// BF_PROTO_RAWDATA_SERIALIZATION is defined.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoShopCategoryReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
