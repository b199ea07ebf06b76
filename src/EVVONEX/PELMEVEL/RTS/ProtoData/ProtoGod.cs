/*
 * Holds one god's definition. Load reads icons, localized name and description, card and ability
 * ids, terrain and UI asset names and numeric modifiers from a binary stream in a fixed order,
 * after the base proto's fields. Per-resource rate bonuses go into a private dictionary during
 * Load, and callers reach them only through GetBuilderResourceRateBonus.
 */
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("god")]
    public sealed class ProtoGod : ProtoBase
    {
        // Locale
        public LocalizedString GodFriendlyName = LocalizedString.Uninitialized;
        public LocalizedString GodFriendlyDescription = LocalizedString.Uninitialized;

        // Raw
        public string GodSmallIcon;
        public string GodLargeIcon;
        public string GodLargeChooserIcon;
        public string GodSmallChooserIcon;
        public string GodBGColor;
        public string GodOdysseyIcon;
        public string CampaignImageIcon;
        public string TempleProtoBuildingName;
        public string BuilderMusic;
        public string AmbientSound;
        public string ExclusiveCardBadge;
        public ProtoId TempleCardId;
        public ProtoId GrantOnUnlockTableId;
        public List<ProtoId> GodExclusiveCardIds = new List<ProtoId>();
        public List<ProtoId> DefenseAbilities = new List<ProtoId>();
        public List<ProtoId> OffenseAbilities = new List<ProtoId>();
        public FixedPointNumber OffenseResourcesStolenBonusFraction = FixedPointNumber.Zero;
        public FixedPointNumber TimePerAddMana;
        public ProtoId SignatureGodBattleCardId;
        public ProtoId GodTowerId;
        public ProtoId RequiredQuest;
        public List<LocalizedString> GodChooseFlavor = new List<LocalizedString>();
        public string GodChooseSprite;
        public string GodChooseBackerSprite;
        public string GodChooseAnim;
        public List<string> GodChooseVoice = new List<string>();
        public string TerrainPrefab;
        public string TerrainCamPrefab;
        public string TerrainBattleCamPrefab;
        public string VersusBackgroundImage;
        public bool Hidden;
        public string BattleTrayDecor;
        public string BattleTrayColor;
        public string FlareFrameColor;
        public string ManaBorderColor;
        public int GodAnimId;
        public string GodRespawnFX;
        public FixedPointNumber SpellCooldownModifier = FixedPointNumber.Zero;


        /// <summary>
        /// Maps a resource proto Id to a bonus fraction. Keys compare through ProtoId.Comparer
        /// rather than default equality, and the map is private, so callers go through
        /// GetBuilderResourceRateBonus.
        /// </summary>
        private Dictionary<ProtoId, FixedPointNumber> mDefenseResourceRateBonusFractions = new Dictionary<ProtoId, FixedPointNumber>( ProtoId.Comparer );

        /// <summary>
        /// The read order below is the binary layout and differs from the declaration order (for
        /// example, GodFriendlyName comes after the icon strings). Reordering or inserting reads
        /// shifts every later field.
        /// </summary>
        public override void Load( BinaryReader reader )
        {
            base.Load( reader );

            GodSmallIcon = reader.ReadString();
            GodLargeIcon = reader.ReadString();
            GodLargeChooserIcon = reader.ReadString();
            GodSmallChooserIcon = reader.ReadString();
            GodBGColor = reader.ReadString();
            GodOdysseyIcon = reader.ReadString();
            CampaignImageIcon = reader.ReadString();
            GodFriendlyName.Load( reader );
            GodFriendlyDescription.Load( reader );
            ExclusiveCardBadge = reader.ReadString();
            TempleCardId = reader.Read<ProtoId>();
            GrantOnUnlockTableId = reader.Read<ProtoId>();
            SignatureGodBattleCardId = reader.Read<ProtoId>();
            GodTowerId = reader.Read<ProtoId>();
            // The three id lists are passed to ReadList and not reassigned, so they keep their
            // field instances; GodChooseVoice below instead takes ReadList's return value.
            reader.ReadList<ProtoId>( GodExclusiveCardIds );
            reader.ReadList<ProtoId>( DefenseAbilities );
            reader.ReadList<ProtoId>( OffenseAbilities );
            BuilderMusic = reader.ReadString();
            RequiredQuest = reader.Read<ProtoId>();
            GodChooseFlavor = reader.ReadList( r =>
            {
                LocalizedString localizedString = LocalizedString.Uninitialized;
                return localizedString;
            }
            , GodChooseFlavor );
            GodChooseSprite = reader.ReadString();
            GodChooseBackerSprite = reader.ReadString();
            GodChooseVoice = reader.ReadList( GodChooseVoice );
            OffenseResourcesStolenBonusFraction = reader.Read<FixedPointNumber>();
            // Each entry is read key first, then value, by the two lambdas, into the private bonus
            // map.
            reader.ReadDictionary( r => r.Read<ProtoId>(), r => r.Read<FixedPointNumber>(), mDefenseResourceRateBonusFractions );
            TerrainPrefab = reader.ReadString();
            TerrainCamPrefab = reader.ReadString();
            TerrainBattleCamPrefab = reader.ReadString();
            AmbientSound = reader.ReadString();
            VersusBackgroundImage = reader.ReadString();            
            GodChooseAnim = reader.ReadString();
            TimePerAddMana = reader.Read<FixedPointNumber>();
            Hidden = reader.ReadBoolean();
            SpellCooldownModifier = reader.Read<FixedPointNumber>();
            BattleTrayDecor = reader.ReadString();
            BattleTrayColor = reader.ReadString();
            FlareFrameColor = reader.ReadString();
            ManaBorderColor = reader.ReadString();
            // GodAnimId is a fixed four-byte BinaryReader.ReadInt32, unlike the 7-bit encoded
            // integers ProtoFeedType reads.
            GodAnimId = reader.ReadInt32();
            GodRespawnFX = reader.ReadString();
        }

        /// <summary>
        /// Returns FixedPointNumber.Zero for a null resource. For a resource whose Id has no entry,
        /// TryGetValue overwrites bonus with the type's default value.
        /// </summary>
        public FixedPointNumber GetBuilderResourceRateBonus (ProtoResource resource)
        {
            FixedPointNumber bonus = FixedPointNumber.Zero;
            if ( resource == null )
            {
                return bonus;
            }
            // For example, if Load read an entry mapping some resource's Id to 0.25, passing that
            // resource returns 0.25.
            mDefenseResourceRateBonusFractions.TryGetValue( resource.Id, out bonus );
            return bonus;
        }
    }
}
