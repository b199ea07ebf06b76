/*
 * Builds computer-controlled opponent towns, and raises an existing sim's progress to a target
 * level. CreateFallbackOpponent seeds a fresh RTSBuilderSim from the current tick and raises its
 * temple and storages. On the homeworld map it then collects candidate expansions and foundations,
 * unlocks some, fills the card inventory, places buildings and adds walls before packing the sim
 * into OpponentBuilderData. The static helpers all draw from the sim's own Rand, so their call
 * order shapes the random result, and storage levels must be set before expansions are checked
 * against resource caps. The Debug methods run the same kinds of steps on an existing sim: earning
 * XP and upgrades, placing buildings, and adding interior walls.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed partial class RTSBuilderSim : RTSSimulation
	{
		/// <summary>
		/// Length of both the ResourceCap and Resources arrays, so every resource index used with
		/// them must stay below 13.
		/// </summary>
		public const int cMaxBuilderResources = 13;
		private const string cFoundationWall = "foundation_wall";
		private const ushort cVersion = 43;
		private const int cAutoTownStars = 3;
		private bool _processingFlagInternal;
		public Dictionary<string, object> SessionData;
		private RTSPlayer mPlayer;
		public int NumberOfNameChanges;
		public int AutotownWinPoints;
		public int RealBattlesSinceLastAutotownBattle;
		public long NextPvPSeasonReset;
		public bool CanClaimLeaderboardRewards;
		public bool IsResetPeriod;
		public bool DebugAutoTownCreation;
		public bool PublishedTown;
		public RTSArmy Army;
		private string mProtoDataVersion = string.Empty;
		/// <summary>
		/// Computed on each read from the current PlayerXp, so it changes as soon as AddPlayerXp
		/// raises the XP; DebugInitializeXPToLevel reads it once per pass for that reason.
		/// </summary>
		public ProtoPlayerRank PlayerRank
		{
			get
			{
				return RTSData.LoadedData.GetPlayerRankForXp(PlayerXp);
			}
		}
		public int AutotownOpponentLevel = -1;
		public RTSCardManager CardManager;
		public ProtoId LastRareCardRecieved;
		public GodManager GodManager;
		public AttackRecordManager AttackRecordManager;
		public QuestManager QuestManager;
		public RewardChestManager mRewardChestManager;
		public ScheduledEventManager ScheduledEventManager;
		public ExperimentManager ExperimentManager;
		public MigrationManager MigrationManager;
		public SimStats SimStats;
		public int CurrentPVPPeriod = -1;
		public List<RTSBuilderObject> Buildings = new List<RTSBuilderObject>();
		public List<RTSBuilderObject> BusyBuildings = new List<RTSBuilderObject>();
		private DateTime mFirstUseTime = DateTime.Now;
		public Dictionary<ProtoId, int> BuildingsRemovedInStartSession = new Dictionary<ProtoId, int>();
		/// <summary>
		/// Per-resource upper limits, indexed like Resources; UpdateStorageToLevel refreshes them
		/// through UpdateResourceCaps after the storage levels change.
		/// </summary>
		private FixedPointNumber[] ResourceCap = new FixedPointNumber[cMaxBuilderResources];
		private FixedPointNumber[] Resources = new FixedPointNumber[cMaxBuilderResources];
		public List<GiftData> GiftsClaimed = new List<GiftData>();
		public int StatEventID = 1;
		public Dictionary<int, ProtoId> UndoBuildingCache = new Dictionary<int, ProtoId>();
		public List<int> EastWallCache = new List<int>();
		public List<int> WestWallCache = new List<int>();
		public List<int> NorthWallCache = new List<int>();
		public List<int> SouthWallCache = new List<int>();
		private Dictionary<ProtoId, int> mMapProgress = new Dictionary<ProtoId, int>(ProtoId.Comparer);
		private Dictionary<ProtoId, int> mCampaignUnlockCelebrationProgress = new Dictionary<ProtoId, int>(ProtoId.Comparer);
		public DateTime NextAllowedTempleSwitch = DateTime.MinValue;
		private Dictionary<ProtoId, int> mClearedExpansionTypesOwned = new Dictionary<ProtoId, int>(ProtoId.Comparer);
		private List<int> mClearedExpansionIds = new List<int>();
		public string PVEFTUEBattle = string.Empty;
		private long mSessionNumFollowers;
		private long mSessionNumFriends;
		private EVVONEX.Core.Random mSlotMachineRand;
		public AmbientManager AmbientManager;
		private int mPurchasedConnectionSlots;
		private bool mHasPlacedFoundationsAndExpansions;
		private GeneratedBattle mGeneratedBattle;
		public List<long> RecentPVPOpponents = new List<long>();
		public DateTime AutomaticPVPRefreshTime = DateTime.MinValue;
		private DateTime DailyRewardAvailableTime = DateTime.MinValue;
		private DateTime CalendarRewardAvailableTime = DateTime.MinValue;
		private DateTime CalendarRewardMonthStartTime = DateTime.MinValue;
		public RTSPvpNodeData PopulatedPVPNode;
		private List<ProtoShopItem> mRotatingShopChosenItems = new List<ProtoShopItem>();
		private DateTime mRotatingShopResetTime = DateTime.MinValue;
		private int CalendarRewardMonth;
		private int CalendarRewardDaysConsumed;
		private List<ProtoId> mLastKnownShopItems;
		private ProtoMap mContinuePVEMap;
		private int mLastKnownLeaderboardRank;
		private int mAssociatedTemple = -1;
		private int mAssociatedWall_OLD = -1;
		private ProtoId mAssociatedWall = ProtoId.Null;
		private int mBoostCard_OLD = -1;
		private ProtoId mBoostCard = ProtoId.Null;
		public bool FriendCardUsed;
		public RTSSimCommand BoostCardConsumeCommand;
		private int mFTUEStage;
		public List<RTSSimEvent> UncaughtQuestEvents = new List<RTSSimEvent>();
		public List<RTSBuildingTaskCommand> RecentBuilderTaskCommandCompletions = new List<RTSBuildingTaskCommand>();
		public int SharedCardIndex_OLD = -1;
		public ProtoId SharedCard = ProtoId.Null;
		public DateTime NextTimeRecommendedFriendReset = DateTime.MinValue;
		public DateTime NextShareClear = DateTime.MinValue;
		public List<SharedFriendData> RecommendedFriendCards = new List<SharedFriendData>();
		public List<WallLine> mInteriorNorthWallLines = new List<WallLine>();
		public List<WallLine> mInteriorEastWallLines = new List<WallLine>();
		public Dictionary<long, SharedCardUsageData> SharedCardUsageList = new Dictionary<long, SharedCardUsageData>();
		private RTSBuilderObject mTownCenter;
		public int NumInteriorWallsPurchased;
		public int LastProtoChestRewarded = -1;
		public bool isTemporary;
		public List<int> InteriorWallsNorth = new List<int>();
		public List<int> InteriorWallsSouth = new List<int>();
		public List<int> InteriorWallsEast = new List<int>();
		public List<int> InteriorWallsWest = new List<int>();
		public AvengeData AvengeNodeData;
		public int DebugCalendarDayOffset;
		public int DebugHourOffset;
		public FixedPointNumber XPGained = FixedPointNumber.Zero;
		private EVVONEX.Core.Collections.BitSet mOccupiedCellsCacheBitSet;
		private int _manaUsed;
		private EVVONEX.Core.Collections.BitSet mPlayerDebugFlags = new EVVONEX.Core.Collections.BitSet();
		/// <summary>
		/// Returns the backing list itself rather than a copy, so its Count rises as ClearExpansion
		/// runs, and UnlockExpansions and UnlockNextFoundation compare that Count against their
		/// limits.
		/// </summary>
		public List<int> ClearedExpansionIds
		{
			get
			{
				return this.mClearedExpansionIds;
			}
		}
		public bool ManaDirty = true;
		private List<RTSBuilderObject> mGetBuildingsWithFamilyWorkingMemory;
		private List<GridCellPosition> mGetAmbientPositionValidCells;
		public RTSBuilderSim()
		{
		}
		/// <summary>
		/// The local rand, seeded with the same tick that is passed to ResetPlayerData, picks the
		/// map and the temple level; every later draw uses sim.Rand. Only the homeworld map gets
		/// expansions, cards, buildings and walls, so a custom map keeps its reset layout.
		/// </summary>
		public static OpponentBuilderData CreateFallbackOpponent(int autoOpponentLevel, int trophies)
		{
			ProtoAutoTown autotownData = ProtoAutoTown.GetLevel(autoOpponentLevel);
			long tick = DateTime.UtcNow.Ticks;
			EVVONEX.Core.Random rand = new EVVONEX.Core.Random(tick);
			ProtoMap map = ProtoMap.HomeworldMap;
			if (autotownData.AutotownCustomMaps.Count > 0)
			{
				// A percentage roll: Range(0, 100) yields 0 to 99, so a custom chance of 30 lets
				// 30 of the 100 values through and picks a custom map.
				if (rand.Range(0, 100) < autotownData.AutotownCustomChance)
				{
					int mapIndex = rand.Range(0, autotownData.AutotownCustomMaps.Count);
					map = (ProtoMap)autotownData.AutotownCustomMaps[mapIndex].Proto;
				}
			}
			RTSBuilderSim sim = new RTSBuilderSim();
			sim.ResetPlayerData(DateTime.UtcNow, tick, -1L, null, map, true);
			// Range's upper bound is exclusive (the same calls index lists with Range(0, Count)),
			// so adding 1 makes the maximum reachable; with a minimum of 2 and a maximum of 4 the
			// call is Range(2, 5), which gives 2, 3 or 4.
			int templeLevel = rand.Range(autotownData.AutotownMinTempleLevel, autotownData.AutotownMaxTempleLevel + 1);
			UpdateTempleToLevel(sim, templeLevel);
			// Storages are raised before FindExpansionsAndFoundations because that step keeps only
			// expansions whose cost fits within the resource caps that these levels set.
			UpdateStorageToLevel(sim, templeLevel);
			// The rolled delta is added to the caller's trophy count, so a delta range of -20 to
			// 20 around 500 trophies gives 480 to 520.
			int trophyCount = sim.Rand.Range(autotownData.AutotownMinTrophyDelta, autotownData.AutotownMaxTrophyDelta + 1);
			trophyCount += trophies;
			sim.DirectlySetResource(RTSResource.trophies, (FixedPointNumber)trophyCount);
			if (map.Id == ProtoMap.HomeworldMap.Id)
			{
				List<RTSBuilderObject> possibleExpansions = new List<RTSBuilderObject>();
				List<RTSBuilderObject> availableFoundations = new List<RTSBuilderObject>();
				FindExpansionsAndFoundations(sim, possibleExpansions, availableFoundations);
				UnlockExpansions(sim, autotownData, possibleExpansions, availableFoundations);
				PopulateCards(sim, autotownData);
				PopulateBuildings(sim, autotownData, availableFoundations);
				sim.DebugInitializeWallsToLevel(autoOpponentLevel);
			}
			// The name is a random AutotownNames entry followed by a number from 0 to 999 with no
			// padding, so an entry joined with 7 ends in "7" and not "007".
			string name = string.Concat(RTSData.ProtoGlobals.AutotownNames[sim.Rand.Range(0, RTSData.ProtoGlobals.AutotownNames.Count)], sim.Rand.Range(0, 1000).ToString());
			sim.mPlayer.Name = name;
			sim.DebugInitializeResourcesToLevel(autoOpponentLevel);
			OpponentBuilderData opponent = OpponentBuilderData.CreateFromSim(sim);
			// Trophies are read back only after DebugInitializeResourcesToLevel has run, so the
			// opponent reports whatever amount the sim holds at this point rather than the value
			// set earlier.
			opponent.DefenderTrophies = sim.GetResourceAmount(RTSResource.trophies).ToInt();
			opponent.User.Name = name;
			opponent.IsAutotown = true;
			return opponent;
		}
		/// <summary>
		/// Raises the headquarters card to the given star level directly through SetStar, with no
		/// token or resource cost.
		/// </summary>
		static void UpdateTempleToLevel(RTSBuilderSim sim, int level)
		{
			RTSCardInstanceData instance = sim.CardManager.GetInstance(sim.GetHeadquarters().AssociatedCard);
			instance.SetStar(level, sim);
		}
		/// <summary>
		/// If several buildings count as storage, the last one in Buildings decides which card is
		/// raised. UpdateResourceCaps runs last so the new caps match the new star levels.
		/// </summary>
		static void UpdateStorageToLevel(RTSBuilderSim sim, int level)
		{
			ProtoId goldStorageCard = ProtoId.Null;
			ProtoId woodStorageCard = ProtoId.Null;
			foreach (RTSBuilderObject building in sim.Buildings)
			{
				if (building.ProtoBuilding.IsGoldResourceStorage)
				{
					goldStorageCard = building.AssociatedCard;
				}
				if (building.ProtoBuilding.IsWoodResourceStorage)
				{
					woodStorageCard = building.AssociatedCard;
				}
			}
			RTSCardInstanceData goldStorage = sim.CardManager.GetInstance(goldStorageCard);
			RTSCardInstanceData woodStorage = sim.CardManager.GetInstance(woodStorageCard);
			goldStorage.SetStar(level, sim);
			woodStorage.SetStar(level, sim);
			sim.UpdateResourceCaps();
		}
		/// <summary>
		/// Appends into lists that the caller owns. A building can land in both lists. Wall-family
		/// foundations are left out, and a foundation is kept only when InstanceTable resolves its
		/// InstanceID.
		/// </summary>
		static void FindExpansionsAndFoundations(RTSBuilderSim sim, List<RTSBuilderObject> possibleExpansions, List<RTSBuilderObject> availableFoundations)
		{
			for (int i = 0; i < sim.Buildings.Count; i++)
			{
				RTSBuilderObject building = sim.Buildings[i];
				if (building != null && building.ProtoBuilding != null)
				{
					if (building.ExpansionData != null && sim.IsExpansionCostWithinResourceCaps(building))
					{
						possibleExpansions.Add(building);
					}
					if (building.ProtoBuilding.IsFoundation && building.ProtoBuilding.Family != "foundation_wall")
					{
						RTSBuilderObject buildingByInstanceID = sim.InstanceTable.GetBuildingByInstanceID(building.InstanceID);
						if (buildingByInstanceID != null)
						{
							availableFoundations.Add(building);
						}
					}
				}
			}
		}
		/// <summary>
		/// The counter starts from the expansions already cleared and advances even when
		/// UnlockNextFoundation returns null, so the loop stops after at most targetCount minus
		/// that starting count passes, even when nothing can be unlocked.
		/// </summary>
		static void UnlockExpansions(RTSBuilderSim sim, ProtoAutoTown protoAutoTown, List<RTSBuilderObject> possibleExpansions, List<RTSBuilderObject> availableFoundations)
		{
			int targetCount = sim.Rand.Range(protoAutoTown.AutotownMinExpansionsCleared, protoAutoTown.AutotownMaxExpansionsCleared + 1);
			int clearedCount = sim.ClearedExpansionIds.Count;
			while (clearedCount < targetCount && possibleExpansions.Count > 0)
			{
				RTSBuilderObject item = sim.UnlockNextFoundation(possibleExpansions);
				if (item != null)
				{
					availableFoundations.Add(item);
				}
				clearedCount++;
			}
		}
		/// <summary>
		/// Collects every card that is not hidden and unlocks at or below the sim's leaderboard
		/// tier; a card with no unlock tier counts as tier 0. Contains stops a card from being
		/// added twice.
		/// </summary>
		static void PopulateCards(RTSBuilderSim sim, ProtoAutoTown protoAutoTown)
		{
			ProtoLeaderboardTier autoOpponentLeaderboardTier = sim.GetProtoLeaderboardTier();
			List<ProtoCard> list = new List<ProtoCard>();
			foreach (ProtoBase item in RTSData.LoadedData.GetProtoInstances<ProtoCard>())
			{
				ProtoCard protoCard = (ProtoCard)item;
				ProtoLeaderboardTier protoLeaderboardTier = (ProtoLeaderboardTier)protoCard.UnlockedAtLeaderboardTier.Proto;
				int unlockTier = 0;
				if (protoLeaderboardTier != null)
				{
					unlockTier = ((ProtoLeaderboardTier)protoCard.UnlockedAtLeaderboardTier.Proto).Tier;
				}
				if (unlockTier <= autoOpponentLeaderboardTier.Tier && !protoCard.Hidden && !list.Contains(protoCard))
				{
					list.Add(protoCard);
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				ProtoCard protoCard2 = list[i];
				int level = 1;
				// Rarity indices 1 to 4 choose the common, uncommon, rare and heroic level ranges
				// from the autotown data; any other index keeps level 1.
				int rarityIndex = ((ProtoCardRarity)protoCard2.Rarity.Proto).Index;
				if (rarityIndex == 1)
				{
					level = sim.Rand.Range(protoAutoTown.AutotownMinCommonLevel, protoAutoTown.AutotownMaxCommonLevel + 1);
				}
				else if (rarityIndex == 2)
				{
					level = sim.Rand.Range(protoAutoTown.AutotownMinUncommonLevel, protoAutoTown.AutotownMaxUncommonLevel + 1);
				}
				else if (rarityIndex == 3)
				{
					level = sim.Rand.Range(protoAutoTown.AutotownMinRareLevel, protoAutoTown.AutotownMaxRareLevel + 1);
				}
				else if (rarityIndex == 4)
				{
					level = sim.Rand.Range(protoAutoTown.AutotownMinHeroicLevel, protoAutoTown.AutotownMaxHeroicLevel + 1);
				}
				RuntimeCardReference cardRef = new RuntimeCardReference(protoCard2.Id, level);
				RTSCardInstanceData cardInstance = new RTSCardInstanceData(cardRef);
				sim.CardManager.AddCardInstance(cardInstance);
			}
		}
		/// <summary>
		/// Walks the foundations in order until the target count is placed. A foundation that no
		/// card fits is skipped without counting toward the target, so fewer buildings than the
		/// target can result.
		/// </summary>
		static void PopulateBuildings(RTSBuilderSim sim, ProtoAutoTown protoAutoTown, List<RTSBuilderObject> availableFoundations)
		{
			int placedCount = 0;
			List<RTSCardInstanceData> sortedPlaceableBuildings = sim.CardManager.GetSortedPlaceableBuildings(false, null, false, false);
			int targetCount = sim.Rand.Range(protoAutoTown.AutotownMinBuildings, protoAutoTown.AutotownMaxBuildings + 1);
			for (int i = 0; i < availableFoundations.Count; i++)
			{
				if (placedCount >= targetCount)
				{
					break;
				}
				RTSBuilderObject foundation = availableFoundations[i];
				// A random start with wrap-around spreads the picks over the sorted cards while
				// still trying each card once; with 5 cards and an offset of 3, the order is 3, 4,
				// 0, 1, 2.
				int startOffset = sim.Rand.Range(0, sortedPlaceableBuildings.Count);
				for (int j = 0; j < sortedPlaceableBuildings.Count; j++)
				{
					int index = (startOffset + j) % sortedPlaceableBuildings.Count;
					RTSCardInstanceData card = sortedPlaceableBuildings[index];
					var command = new PlaceCardOnFoundationCommand(foundation.InstanceID, card.Proto.Id);
					List<string> list = new List<string>();
					// Besides CanExecute, a card is refused once it already has
					// AutotownDuplicatePlacementLimit placed instances, which caps how many copies
					// of one building appear.
					if (command.CanExecute(sim, list) && card.AssociatedInstanceIds.Count < protoAutoTown.AutotownDuplicatePlacementLimit)
					{
						sim.AddCardToFoundation(foundation.InstanceID, card.Proto.Id);
						// The undo cache is cleared after each placement, so these generated
						// placements cannot be undone.
						sim.ClearUndoCache();
						placedCount++;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Repeats simulated battle rewards until PlayerXp reaches the minimum for the level, then
		/// fills the town with expansions and foundations. The storages are looked up once before
		/// the loop, and the last matching building wins.
		/// </summary>
		public void DebugInitializeXPToLevel(int level)
		{
			this.DebugAutoTownCreation = true;
			int minXpForPlayerLevel = RTSData.LoadedData.GetMinXpForPlayerLevel(level);
			RTSCardInstanceData headquarters = this.CardManager.GetInstance(this.GetHeadquarters().AssociatedCard);
			ProtoId goldStorageCard = ProtoId.Null;
			ProtoId woodStorageCard = ProtoId.Null;
			List<RandomItemResult> result = null;
			foreach (RTSBuilderObject current in this.Buildings)
			{
				if (current.ProtoBuilding.IsGoldResourceStorage)
				{
					goldStorageCard = current.AssociatedCard;
				}
				if (current.ProtoBuilding.IsWoodResourceStorage)
				{
					woodStorageCard = current.AssociatedCard;
				}
			}
			RTSCardInstanceData goldStorage = this.CardManager.GetInstance(goldStorageCard);
			RTSCardInstanceData woodStorage = this.CardManager.GetInstance(woodStorageCard);
			int passes = 0;
			while (this.PlayerXp < minXpForPlayerLevel)
			{
				ProtoPlayerRank playerRank = this.PlayerRank;
				int resourceAmount = this.GetResourceAmount(RTSResource.trophies).ToInt();
				ProtoLeaderboardTier tierForTrophies = ProtoLeaderboardTier.GetTierForTrophies(resourceAmount);
				// Each pass rolls at most the first three battle chest tables of the tier that
				// matches the current trophies, skipping any table that does not resolve.
				if (playerRank != null)
				{
					int tableIndex = 0;
					while (tableIndex < 3 && tableIndex < tierForTrophies.BattleChestTableIds.Count)
					{
						ProtoRandomTable protoRandomTable = (ProtoRandomTable)tierForTrophies.BattleChestTableIds[tableIndex].Proto;
						if (protoRandomTable != null)
						{
							this.RollAndGrant(protoRandomTable, ref result, null, 1, false, default(FVector2), true);
						}
						tableIndex++;
					}
				}
				this.AddPlayerXp(this.Map.PlayerXPReward);
				ProtoPlayerRank playerRankForXp = RTSData.LoadedData.GetPlayerRankForXp(this.PlayerXp);
				// Trophies are reset to the new rank's AutoTrophyValue, so the next pass rolls
				// chests from that rank's tier.
				this.DirectlySetResource(RTSResource.trophies, FixedPointNumber.Create((long)playerRankForXp.AutoTrophyValue));
				if (goldStorage.HasTokensToUpgrade() && goldStorage.Stars < playerRankForXp.AutoMaxTempleLevel)
				{
					// The token cost is read at the current star level before Upgrade runs, so a
					// card at 2 stars pays the level-2 cost and is then upgraded. Each storage
					// gains at most one level per pass and stops at AutoMaxTempleLevel.
					goldStorage.TokenCount -= goldStorage.Proto.GetTokensForLevel(goldStorage.Stars);
					goldStorage.Upgrade(this, -1, false);
				}
				if (woodStorage.HasTokensToUpgrade() && woodStorage.Stars < playerRankForXp.AutoMaxTempleLevel)
				{
					woodStorage.TokenCount -= woodStorage.Proto.GetTokensForLevel(woodStorage.Stars);
					woodStorage.Upgrade(this, -1, false);
				}
				// The headquarters is gated by its upgrade cost against resource caps rather than
				// by tokens, and is likewise held at AutoMaxTempleLevel.
				if (this.IsTempleUpgradeCostWithinResourceCaps(headquarters) && headquarters.Stars < playerRankForXp.AutoMaxTempleLevel)
				{
					headquarters.Upgrade(this, -1, false);
				}
				passes++;
			}
			this.FillBuilderWithExpansionsAndFoundations();
		}
		/// <summary>
		/// A million gems are granted first, tagged with the Other transaction category. Limits
		/// come from the autotown level for the current temple level, not from the parameter.
		/// </summary>
		public void DebugInitializeBuildingsToLevel(int level)
		{
			Dictionary<string, object> sessionData = null;
			sessionData = new Dictionary<string, object>();
			sessionData.Add("category", (object)RTSBuilderSim.transactionType.Other);
			this.AddResource(RTSResource.gems, FixedPointNumber.Create(1000000L), sessionData, true);
			ProtoTempleLevel protoTempleLevel = this.GetProtoTempleLevel();
			ProtoAutoTown autotownLevel = ProtoAutoTown.GetStartingLevel(protoTempleLevel.Level);
			List<RTSBuilderObject> possibleExpansions = new List<RTSBuilderObject>();
			List<RTSBuilderObject> availableFoundations = new List<RTSBuilderObject>();
			int i = 0;
			foreach (KeyValuePair<ProtoId, RTSCardInstanceData> current in this.CardManager.CardInventory)
			{
				RTSCardInstanceData value = current.Value;
				if (!value.IsTemple)
				{
					// Each card other than the temple is upgraded for as long as its tokens cover
					// the cost at its current level, stopping at AutotownMaxBuildingLevel.
					while (value.HasTokensToUpgrade() && value.Stars < autotownLevel.AutotownMaxBuildingLevel)
					{
						value.TokenCount -= value.Proto.GetTokensForLevel(value.Stars);
						value.Upgrade(this, -1, false);
					}
				}
			}
			// Same gathering as FindExpansionsAndFoundations: expansions within the resource caps,
			// and foundations that are not walls and resolve in InstanceTable.
			for (int j = 0; j < this.Buildings.Count; j++)
			{
				RTSBuilderObject building = this.Buildings[j];
				if (building != null && building.ProtoBuilding != null)
				{
					if (building.ExpansionData != null && this.IsExpansionCostWithinResourceCaps(building))
					{
						possibleExpansions.Add(building);
					}
					if (building.ProtoBuilding.IsFoundation && building.ProtoBuilding.Family != "foundation_wall")
					{
						RTSBuilderObject buildingByInstanceID = this.InstanceTable.GetBuildingByInstanceID(building.InstanceID);
						if (buildingByInstanceID != null)
						{
							availableFoundations.Add(building);
						}
					}
				}
			}
			List<RTSCardInstanceData> sortedPlaceableBuildings = this.CardManager.GetSortedPlaceableBuildings(false, null, false, false);
			// Stops when there are no cards or foundations left, or when the total placement limit
			// is reached; i counts only successful placements.
			while (sortedPlaceableBuildings.Count > 0 && availableFoundations.Count > 0 && i < autotownLevel.AutotownTotalPlacementLimit)
			{
				int index = this.Rand.Range(0, sortedPlaceableBuildings.Count);
				RTSCardInstanceData card = sortedPlaceableBuildings[index];
				int index2 = this.Rand.Range(0, availableFoundations.Count);
				RTSBuilderObject foundation = availableFoundations[index2];
				var command = new PlaceCardOnFoundationCommand(foundation.InstanceID, card.Proto.Id);
				List<string> errors = new List<string>();
				if (command.CanExecute(this, errors) && card.AssociatedInstanceIds.Count < autotownLevel.AutotownDuplicatePlacementLimit)
				{
					this.AddCardToFoundation(foundation.InstanceID, card.Proto.Id);
					this.ClearUndoCache();
					i++;
					// A used foundation is removed. When the last one is used, one more expansion
					// is cleared to supply a new foundation, but only while the cleared count is
					// below AutotownMaxExpansionsCleared.
					availableFoundations.RemoveAt(index2);
					if (sortedPlaceableBuildings.Count > 0 && availableFoundations.Count == 0 && possibleExpansions.Count > 0 && this.ClearedExpansionIds.Count < autotownLevel.AutotownMaxExpansionsCleared)
					{
						RTSBuilderObject newFoundation = this.UnlockNextFoundation(possibleExpansions);
						if (newFoundation != null)
						{
							availableFoundations.Add(newFoundation);
						}
					}
				}
				else
				{
					// A failed pair drops the card, even though it might have fit a different
					// foundation, so each failure shrinks the candidate cards and the loop ends.
					sortedPlaceableBuildings.RemoveAt(index);
				}
			}
		}
		/// <summary>
		/// Returns null when the temple's ExpansionLimit is reached or when no candidate is a
		/// fringe expansion. Otherwise it clears a random fringe expansion, removes it from the
		/// caller's list, and returns the same object for callers to use as a foundation.
		/// </summary>
		private RTSBuilderObject UnlockNextFoundation(List<RTSBuilderObject> possibleExpansions)
		{
			List<int> fringeIndexes = new List<int>();
			ProtoTempleLevel protoTempleLevel = this.GetProtoTempleLevel();
			if (this.ClearedExpansionIds.Count >= protoTempleLevel.ExpansionLimit)
			{
				return null;
			}
			for (int i = 0; i < possibleExpansions.Count; i++)
			{
				RTSBuilderObject expansion = possibleExpansions[i];
				if (expansion.ExpansionData.IsFringeExpansion)
				{
					fringeIndexes.Add(i);
				}
			}
			if (fringeIndexes.Count <= 0)
			{
				return null;
			}
			int index = this.Rand.Range(0, fringeIndexes.Count);
			int index2 = fringeIndexes[index];
			RTSBuilderObject expansionToClear = possibleExpansions[index2];
			this.ClearExpansion(expansionToClear);
			// index2 is the position in possibleExpansions, not in fringeIndexes, so the entry
			// removed is the one that was just cleared.
			possibleExpansions.RemoveAt(index2);
			return expansionToClear;
		}
		public void DebugInitializeWallsToLevel(int level)
		{
			// The town is filled first so that the side checks below see the final building
			// layout.
			this.FillBuilderWithExpansionsAndFoundations();
			RTSCardInstanceData wallCard = null;
			int bestStep = 0;
			List<RTSCardInstanceData> unlockedCardsWithTag = this.CardManager.GetUnlockedCardsWithTag(ProtoCard.Tags.building, null);
			foreach (RTSCardInstanceData current in unlockedCardsWithTag)
			{
				ProtoBuilding associatedProtoBuilding = current.GetAssociatedProtoBuilding();
				if (associatedProtoBuilding != null && associatedProtoBuilding.Family.Contains("wall"))
				{
					int progressionStep = current.ProgressionStep;
					// The comparison is strict, so on a tie the first card found is kept, and a
					// card at step 0 is never chosen because bestStep starts at 0.
					if (progressionStep > bestStep)
					{
						bestStep = progressionStep;
						wallCard = current;
					}
				}
			}
			if (wallCard != null)
			{
				SocketWallCardCommand command = new SocketWallCardCommand(wallCard.CardId);
				this.ProcessCommand(command);
			}
			ProtoAutoTown protoAutoTown = ProtoAutoTown.GetLevel(level);
			if (protoAutoTown != null)
			{
				List<RTSBuilderObject> westSides = new List<RTSBuilderObject>();
				List<RTSBuilderObject> eastSides = new List<RTSBuilderObject>();
				List<RTSBuilderObject> northSides = new List<RTSBuilderObject>();
				List<RTSBuilderObject> southSides = new List<RTSBuilderObject>();
				List<Vec2i16> wallCells = new List<Vec2i16>();
				// This placement block runs only when the level resolves to autotown data;
				// UpdateWalls at the end runs either way.
				foreach (RTSBuilderObject gatehouse in this.Buildings)
				{
					if (gatehouse.IsGatehouse)
					{
						// Gatehouses run first so that their cells are recorded in wallCells, which is
						// shared with every later placement check.
						gatehouse.CanPlaceInteriorWallSouth(ref wallCells);
						gatehouse.CanPlaceInteriorWallEast(ref wallCells);
						gatehouse.CanPlaceInteriorWallWest(ref wallCells);
						gatehouse.CanPlaceInteriorWallNorth(ref wallCells);
					}
				}
				foreach (RTSBuilderObject building in this.Buildings)
				{
					// Blockers, walls, gatehouses and the headquarters are never given interior
					// walls; every other building is tested on all four sides against the same
					// wallCells.
					if (!building.IsExpansionBlocker && !building.IsWall && !building.IsGatehouse)
					{
						if (!building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
						{
							if (building.CanPlaceInteriorWallWest(ref wallCells))
							{
								westSides.Add(building);
							}
							if (building.CanPlaceInteriorWallEast(ref wallCells))
							{
								eastSides.Add(building);
							}
							if (building.CanPlaceInteriorWallNorth(ref wallCells))
							{
								northSides.Add(building);
							}
							if (building.CanPlaceInteriorWallSouth(ref wallCells))
							{
								southSides.Add(building);
							}
						}
					}
				}
				// Both bounds are inclusive through the +1. The rolled value is stored on the sim,
				// not only used locally.
				this.NumInteriorWallsPurchased = this.Rand.Range(protoAutoTown.AutotownMinFortifications, protoAutoTown.AutotownFortificationLimit + 1);
				int wallsPlaced = 0;
				// Counts candidate building sides. A building listed on two sides counts twice,
				// and only non-empty side lists are added to sides.
				int attemptsLeft = northSides.Count + eastSides.Count + westSides.Count + southSides.Count;
				List<KeyValuePair<int, List<RTSBuilderObject>>> sides = new List<KeyValuePair<int, List<RTSBuilderObject>>>();
				if (westSides.Count > 0)
				{
					// Each list is paired with the key that is passed to
					// AutoTownAttemptToSetInteriorWall along with the chosen building.
					sides.Add(new KeyValuePair<int, List<RTSBuilderObject>>(3, westSides));
				}
				if (eastSides.Count > 0)
				{
					sides.Add(new KeyValuePair<int, List<RTSBuilderObject>>(1, eastSides));
				}
				if (northSides.Count > 0)
				{
					sides.Add(new KeyValuePair<int, List<RTSBuilderObject>>(0, northSides));
				}
				if (southSides.Count > 0)
				{
					sides.Add(new KeyValuePair<int, List<RTSBuilderObject>>(2, southSides));
				}
				// Each attempt removes the building from its side list; a success raises
				// wallsPlaced and a failure lowers attemptsLeft, so attemptsLeft minus wallsPlaced
				// equals the candidates left. With 5 candidates, 2 successes and 1 failure leave 4
				// minus 2, which is 2 candidates.
				while (wallsPlaced < attemptsLeft && wallsPlaced < this.NumInteriorWallsPurchased)
				{
					int index = this.Rand.Range(0, sides.Count);
					KeyValuePair<int, List<RTSBuilderObject>> keyValuePair = sides[index];
					int key = keyValuePair.Key;
					RTSBuilderObject building = keyValuePair.Value[this.Rand.Range(0, keyValuePair.Value.Count)];
					if (this.AutoTownAttemptToSetInteriorWall(building, key))
					{
						wallsPlaced++;
						keyValuePair.Value.Remove(building);
						if (keyValuePair.Value.Count == 0)
						{
							// An emptied side list is dropped so that the random side pick only
							// lands on lists that still have buildings.
							sides.RemoveAt(index);
						}
					}
					else
					{
						keyValuePair.Value.Remove(building);
						if (keyValuePair.Value.Count == 0)
						{
							sides.RemoveAt(index);
						}
						attemptsLeft--;
					}
				}
			}
			// Rebuilds the wall layout after the socketed wall card and any interior walls have
			// been set.
			RTSWallBuilder.UpdateWalls(this, true, true);
		}
	}
}
