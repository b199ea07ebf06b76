/*
 * Holds the game-wide tuning values that the rest of the game reads. The five sub-groups are built
 * on construction and filled by Load in place, before the flat fields. The flat fields follow
 * grouped by region: town layout, player naming and progression, rewards and shop, battle flags,
 * social polling intervals, and interface settings. DefenseChestResource and GetProgressionLevel
 * derive lookups from the loaded values. Any change to a field's type, order or presence must be
 * matched in the data writer, because Load has no version check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The game-wide settings of the data file, read as RTSData.ProtoGlobals, with the battle,
    /// path finding, networking, mail and render groups. Load reads the fields in declaration
    /// order. The class name differs from the property's so that ProtoGlobals.X under "using
    /// static RTSData" names the property.
    /// </summary>
    public sealed partial class ProtoGameGlobals
    {
        /// <summary>
        /// The groups start as empty instances, so they are never null even before Load runs.
        /// </summary>
        public ProtoBattleGlobals Battle = new ProtoBattleGlobals();
        public ProtoPathFindingGlobals PathFinding = new ProtoPathFindingGlobals();
        public ProtoNetworkingGlobals Networking = new ProtoNetworkingGlobals();
        public ProtoMailGlobals MailGlobals = new ProtoMailGlobals();
        public ProtoRenderGlobals Render = new ProtoRenderGlobals();

        #region Town
        public int CitizenCount;
        /// <summary>
        /// Vec2i16 lists hold grid coordinates; their meaning is decided by the code that reads
        /// them.
        /// </summary>
        public List<Vec2i16> StartingCityExpansions = new List<Vec2i16>();
        public List<Vec2i16> StartingCityFringeExpansions = new List<Vec2i16>();
        /// <summary>
        /// These are parallel lists of gold and wood values, each read as its own list.
        /// </summary>
        public List<int> InteriorWallGoldCost = new List<int>();
        public List<int> InteriorWallWoodCost = new List<int>();
        public List<ProtoId> LimitsToShowOnTown = new List<ProtoId>();
        public bool ShowBuildingDeployCounts;
        public int MaxHarvestableSpawns;
        public List<string> AutotownNames = new List<string>();
        #endregion

        #region Player
        /// <summary>
        /// Strings start as empty rather than null, so readers can use them before Load.
        /// </summary>
        public string GeneratedNameString = string.Empty;
        public int NumFreeNameChanges;
        public int NameChangeCost;
        public int LevelSharedCardUnlocksAt;
        public int ReuseFriendCardCost;
        public ProtoId PvpUnlockQuestId;
        public bool GodSwitchingEnabled;
        /// <summary>
        /// The entries are kept in data order; GetProgressionLevel does not depend on how they are
        /// sorted.
        /// </summary>
        public List<ProtoProgressionLevel> ProgressionLevels = new List<ProtoProgressionLevel>();
        #endregion

        #region Rewards and shop
        public int DailyRewardResetHour;
        public int RewardChestsLimit;
        /// <summary>
        /// This is the enum value that DefenseChestResource matches against the loaded
        /// ProtoResource entries.
        /// </summary>
        public RTSResource DefenseChestResourceType;
        public int DefenseChestCost;
        public ProtoId DefenseRewardChestId;
        public ProtoId BaseShareRewardId;
        public string RotatingShopCategory = string.Empty;
        public ProtoId ShopDefaultTab;
        public List<ProtoLeaderboardLeague> LeaderboardLeagues = new List<ProtoLeaderboardLeague>();
        #endregion

        #region Battle
        /// <summary>
        /// This is read with ReadTimeSpan, not as a plain integer.
        /// </summary>
        public TimeSpan BattleRefreshTime;
        public bool FlareEnabled;
        public bool ScoutTipsOnByDefault;
        public bool ShowRetryButton;
        public bool SkipOpponentEnabled;
        public bool UsePerceptionRadius;
        public int BypassDistanceToScan;
        public List<LocalizedString> NoChestWinHints = new List<LocalizedString>();
        public List<LocalizedString> NoChestPVPLossHints = new List<LocalizedString>();
        #endregion

        #region Social
        public bool CanSendGiftToFriends;
        public bool CanChangeGameLanguage;
        public int RecommendedFriendsLimit;
        /// <summary>
        /// All the Request*Interval values and SocialFetchInterval are plain 7-bit encoded
        /// integers; their unit is set by the code that uses them.
        /// </summary>
        public int RequestFeedUpdateInterval;
        public int RequestFollowerUpdateInterval;
        public int RequestGuildUpdateInterval;
        public int RequestMailUpdateInterval;
        public int SocialFetchInterval;
        #endregion

        #region Interface
        public int DoobersForMinResources;
        public int DoobersForMaxResources;
        public int UIDoobersForMinResources;
        public int UIDoobersForMaxResources;
        /// <summary>
        /// The two float settings are read as 4-byte singles.
        /// </summary>
        public float QuestSliderPersistanceTime;
        public float InspectCardTriggerTime;
        public string TabToOpenQuestsTo = string.Empty;
        public List<string> DialogUIToTrack = new List<string>();
        public int DebugDeviceOutputMaxLines;
        public string URLPrivacyPolicy = string.Empty;
        public string URLTOS = string.Empty;
        public string URLHelp = string.Empty;
        public string URLForums = string.Empty;
        #endregion

        /// <summary>
        /// The resource a defense chest costs to claim.
        /// </summary>
        public ProtoResource DefenseChestResource
        {
            // Every access scans all loaded ProtoResource instances and returns the first with a
            // matching type, or null when none match, so callers that use it often may want to
            // keep the result.
            get
            {
                foreach (ProtoResource resource in RTSData.LoadedData.GetProtoInstances<ProtoResource>())
                {
                    if (resource.ResourceType == DefenseChestResourceType)
                    {
                        return resource;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The highest progression level whose first step the card has reached; null when the
        /// step is below them all.
        /// </summary>
        public ProtoProgressionLevel GetProgressionLevel(int progressionStep)
        {
            // Example: with levels at minimum steps 0, 5 and 10, step 7 returns the level at 5,
            // step 10 returns the level at 10, and step -1 returns null. Because the comparison is
            // strict, the first of two levels with equal minimums wins.
            ProtoProgressionLevel result = null;
            foreach (var level in ProgressionLevels)
            {
                if (level.MinProgressionStep <= progressionStep &&
                    (result == null || level.MinProgressionStep > result.MinProgressionStep))
                {
                    result = level;
                }
            }
            return result;
        }

        /// <summary>
        /// The stream must match the writer exactly: the sub-groups come first, then each region in
        /// turn; a missing or extra field shifts every later read.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            Battle.Load(reader);
            PathFinding.Load(reader);
            Networking.Load(reader);
            MailGlobals.Load(reader);
            Render.Load(reader);

            // Integers use the 7-bit variable-length encoding, and booleans take one byte each.
            CitizenCount = reader.Read7BitEncodedInt32();
            // ReadList is given the current list, and its result replaces the field.
            StartingCityExpansions = reader.ReadList(StartingCityExpansions);
            StartingCityFringeExpansions = reader.ReadList(StartingCityFringeExpansions);
            InteriorWallGoldCost = reader.ReadList(InteriorWallGoldCost);
            InteriorWallWoodCost = reader.ReadList(InteriorWallWoodCost);
            LimitsToShowOnTown = reader.ReadList(LimitsToShowOnTown);
            ShowBuildingDeployCounts = reader.ReadBoolean();
            MaxHarvestableSpawns = reader.Read7BitEncodedInt32();
            AutotownNames = reader.ReadList(AutotownNames);

            GeneratedNameString = reader.ReadString();
            NumFreeNameChanges = reader.Read7BitEncodedInt32();
            NameChangeCost = reader.Read7BitEncodedInt32();
            LevelSharedCardUnlocksAt = reader.Read7BitEncodedInt32();
            ReuseFriendCardCost = reader.Read7BitEncodedInt32();
            // ProtoIds are read through the generic Read<ProtoId>.
            PvpUnlockQuestId = reader.Read<ProtoId>();
            GodSwitchingEnabled = reader.ReadBoolean();
            ProgressionLevels = reader.ReadList(ProgressionLevels);

            DailyRewardResetHour = reader.Read7BitEncodedInt32();
            RewardChestsLimit = reader.Read7BitEncodedInt32();
            // The resource type has its own reader, ReadRTSResource.
            DefenseChestResourceType = reader.ReadRTSResource();
            DefenseChestCost = reader.Read7BitEncodedInt32();
            DefenseRewardChestId = reader.Read<ProtoId>();
            BaseShareRewardId = reader.Read<ProtoId>();
            RotatingShopCategory = reader.ReadString();
            ShopDefaultTab = reader.Read<ProtoId>();
            // Each league entry is read by the list reader in turn.
            LeaderboardLeagues = reader.ReadList(LeaderboardLeagues);

            BattleRefreshTime = reader.ReadTimeSpan();
            FlareEnabled = reader.ReadBoolean();
            ScoutTipsOnByDefault = reader.ReadBoolean();
            ShowRetryButton = reader.ReadBoolean();
            SkipOpponentEnabled = reader.ReadBoolean();
            UsePerceptionRadius = reader.ReadBoolean();
            BypassDistanceToScan = reader.Read7BitEncodedInt32();
            // The hint lists hold LocalizedString entries read by the list reader.
            NoChestWinHints = reader.ReadList(NoChestWinHints);
            NoChestPVPLossHints = reader.ReadList(NoChestPVPLossHints);

            CanSendGiftToFriends = reader.ReadBoolean();
            CanChangeGameLanguage = reader.ReadBoolean();
            RecommendedFriendsLimit = reader.Read7BitEncodedInt32();
            RequestFeedUpdateInterval = reader.Read7BitEncodedInt32();
            RequestFollowerUpdateInterval = reader.Read7BitEncodedInt32();
            RequestGuildUpdateInterval = reader.Read7BitEncodedInt32();
            RequestMailUpdateInterval = reader.Read7BitEncodedInt32();
            SocialFetchInterval = reader.Read7BitEncodedInt32();

            DoobersForMinResources = reader.Read7BitEncodedInt32();
            DoobersForMaxResources = reader.Read7BitEncodedInt32();
            UIDoobersForMinResources = reader.Read7BitEncodedInt32();
            UIDoobersForMaxResources = reader.Read7BitEncodedInt32();
            // The floats are read with ReadSingle, matching their declared type.
            QuestSliderPersistanceTime = reader.ReadSingle();
            InspectCardTriggerTime = reader.ReadSingle();
            TabToOpenQuestsTo = reader.ReadString();
            DialogUIToTrack = reader.ReadList(DialogUIToTrack);
            DebugDeviceOutputMaxLines = reader.Read7BitEncodedInt32();
            URLPrivacyPolicy = reader.ReadString();
            URLTOS = reader.ReadString();
            URLHelp = reader.ReadString();
            URLForums = reader.ReadString();
        }
    }
}
