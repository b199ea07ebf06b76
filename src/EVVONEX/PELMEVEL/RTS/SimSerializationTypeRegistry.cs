/*
 * Builds one shared registry of the simulation's serializable types. The static constructor runs
 * once, before the type is first used. It calls RegisterSerializationHelpers, then reads Instance,
 * which creates the singleton, and adds each type to it with Register or RegisterHelpers. So every
 * caller that reads Instance gets a registry that already holds the full list. The second
 * constructor builds a separate registry from an existing one and leaves the shared instance
 * untouched.
 */
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS {
	public sealed class SimSerializationTypeRegistry : SerializationTypeRegistry {
		/// <summary>
		/// Backing field for Instance. It stays null until Instance is first read, and the static
		/// constructor does that read itself.
		/// </summary>
		private static SimSerializationTypeRegistry mInstance;
		/// <summary>
		/// Instance uses this constructor to make the shared registry, which starts empty until the
		/// static constructor fills it.
		/// </summary>
		public SimSerializationTypeRegistry() {
		}

		/// <summary>
		/// Passes an existing registry to the base constructor. The result is a new object and is
		/// never stored in mInstance, so Instance does not return it.
		/// </summary>
		public SimSerializationTypeRegistry(SerializationTypeRegistry import) : base(import) {
		}

		/// <summary>
		/// Creates the registry lazily on first read. C# runs the static constructor before any
		/// static member is read, and that constructor reads Instance first. So outside code only
		/// ever reaches an instance whose registration has already run.
		/// </summary>
		public static SimSerializationTypeRegistry Instance {
			get {
				if (mInstance == null) {
					mInstance = new SimSerializationTypeRegistry();
				}

				return mInstance;
			}
		}

		/// <summary>
		/// C# runs this once per AppDomain, before the first instance is made or any static member
		/// is used. Calling the parameterless constructor from outside therefore also triggers the
		/// full registration first.
		/// </summary>
		static SimSerializationTypeRegistry() {
			// Runs before the first read of Instance, so the singleton does not exist yet at this
			// call.
			RegisterSerializationHelpers();
			Instance.Register<BattleSummary>();
			Instance.Register<UserInfo>();

			Instance.Register<ProtoData.RandomItemResult>();
			Instance.Register<OpponentBuilderData>();
			Instance.Register<GeneratedBattle>();
			Instance.Register<EventDescription>();
			Instance.Register<RTSPvpNodeData>();
			Instance.Register<AvengeData>();
			Instance.Register<RaidableResources>();

			// Containers for simulation objects and recorded playback are registered ahead of the
			// simulation types.
			Instance.Register<InstanceTable>();
			Instance.Register<SimulationFilm>();


			// Each group opens with RegisterHelpers on a broader type, such as RTSSimulation,
			// SimulationReplay, RTSSimCommand or ICommandValidationData. Register then follows for
			// the specific types listed under it.
			Instance.RegisterHelpers<RTSSimulation>();
			Instance.Register<RTSBattleSim>();
			Instance.Register<RTSBuilderSim>();

			Instance.RegisterHelpers<SimulationReplay>();
			Instance.Register<BuilderSimReplay>();
			Instance.Register<BattleSimReplay>();
			Instance.Register<BattleSimReplay.BattleReplayValidationData>();

			// Builder-side command, shared data, army and manager types follow. Nested types are
			// registered through their containing class names, such as RTSBuilderSim.GiftData.
			Instance.Register<ConsumeBoostCardCommand>();
			Instance.Register<RTSBuilderSim.SharedCardUsageData>();
			Instance.Register<RTSBuilderSim.SharedFriendData>();
			Instance.Register<RTSBuilderSim.GiftData>();
			Instance.Register<RTSArmy>();
			Instance.Register<RTSCardManager>();
			Instance.Register<RTSWorldManager>();
			Instance.Register<AttackRecordManager>();
			Instance.Register<QuestManager>();
			Instance.Register<AmbientManager>();
			Instance.Register<RewardChestManager>();

			Instance.Register<AmbientSlot>();
			Instance.Register<AmbientObjectInstance>();
			Instance.Register<SimStats>();
			Instance.Register<ScheduledEventManager>();
			Instance.Register<ExperimentManager>();
			Instance.Register<MigrationManager>();


			// Player, card, battle and builder object data come before RegisterHelpers on
			// RTSSimObject.
			Instance.Register<RTSPlayer>();
			Instance.Register<BattleCardData>();
			Instance.Register<RTSCardInstanceData>();
			Instance.Register<RTSBattleInstanceData>();
			Instance.Register<AttackRecord>();
			Instance.Register<QuestInstance>();
			Instance.Register<RTSBattleObject>();
			Instance.Register<RTSBuilderObject>();

			Instance.RegisterHelpers<RTSSimObject>();

			Instance.Register<RewardChest>();
			Instance.Register<GodManager>();
			Instance.Register<UserGodData>();
			Instance.Register<ScheduledEvent>();


			// Command registration starts here. RTSSimCommand gets helpers first, then the debug
			// flag commands.
			Instance.RegisterHelpers<RTSSimCommand>();
			Instance.RegisterHelpers<SimDebugFlagSetCommand>();
			Instance.Register<SimDebugFlagsResetCommand>();

			Instance.RegisterHelpers<ICommandValidationData>();
			Instance.Register<RTSBuilderSim.CommandValidationData>();

			// BattleSimCommand and BattleUserCommand both get helpers before the battle-only
			// commands that follow.
			Instance.RegisterHelpers<BattleSimCommand>();
			Instance.RegisterHelpers<BattleUserCommand>();
			Instance.Register<ArmyAttackCommand>();
			Instance.Register<FTUEGarrisonSpawnCommand>();
			Instance.Register<FTUEEnableManaRecoveryCommand>();
			Instance.Register<CastAbilityCommand>();
			Instance.Register<InvokeUserActivatedAbilityCommand>();
			Instance.Register<ExitBattleCommand>();
			Instance.Register<BattleAutoStartCommand>();
			Instance.Register<RTSBuildingTaskCommand>();
			Instance.Register<WorldManagerUpdateCommand>();

			// UserCommand gets helpers here. Every command from this point to the end of the
			// method is added with plain Register.
			Instance.RegisterHelpers<UserCommand>();

			Instance.Register<ClearExpansionCommand>();
			Instance.Register<CollectResourceCommand>();
			Instance.Register<EndBattleCommand>();
			Instance.Register<MoveBuildingCommand>();
			Instance.Register<SwapBuildingCommand>();
			Instance.Register<RotateWallCommand>();
			Instance.Register<MoveWallCommand>();
			Instance.Register<BuyBuildingCommand>();
			Instance.Register<StartPveBattleCommand>();
			Instance.Register<StartPvpBattleCommand>();
			Instance.Register<ScoutBattleCommand>();
			Instance.Register<StartScoutedBattleCommand>();
			Instance.Register<StartAIBattleCommand>();
			Instance.Register<PutCardInDeckCommand>();
			Instance.Register<SetDeckCommand>();
			Instance.Register<AddConsumableToDeckCommand>();
			Instance.Register<RemoveCardFromDeckCommand>();
			Instance.Register<SwapConsumableIntoDeckCommand>();
			Instance.Register<BuyCardPackCommand>();
			Instance.Register<SetSharedCardCommand>();
			Instance.Register<SendThankYouCommand>();
			Instance.Register<SetFriendCardCommand>();
			Instance.Register<AccelerateBuildingCommand>();
			Instance.Register<AccelerateHarvestableCommand>();
			Instance.Register<BuyResourcesCommand>();
			Instance.Register<BuyMultipleResourcesCommand>();
			Instance.Register<PurchaseShopItemCommand>();
			Instance.Register<SwitchTempleCommand>();
			Instance.Register<RepairTempleCommand>();
			Instance.Register<SocketWallCardCommand>();
			Instance.Register<SetFTUEStageCommand>();
			Instance.Register<ToggleFortificationEventCommand>();
			Instance.Register<ClearInternalWallsCommand>();
			Instance.Register<PurchasePandorasBoxCommand>();
			Instance.Register<ProcessPendingAttackRecordsCommand>();
			Instance.Register<MarkAttackRecordViewedCommand>();
			Instance.Register<MarkAttackRecordClaimedCommand>();

			Instance.Register<ResetQuestlineCommand>();
			Instance.Register<RequiredQuestDialogClosedCommand>();
			Instance.Register<UXLogicNodesCompleteCommand>();
			Instance.Register<QuestManagerPeriodicUpdateCommand>();
			Instance.Register<UpdatePVPStateCommand>();
			Instance.Register<CheckForQuestsToActivateCommand>();
			Instance.Register<RemovePVPBattleCommand>();
			Instance.Register<UxTrackClickCommand>();
			Instance.Register<ClaimQuestRewardCommand>();
			Instance.Register<QuestViewedCommand>();
			Instance.Register<ResetSubquestProgressCommand>();

			Instance.Register<AccelerateTempleSwitchCommand>();

			Instance.Register<ConsumeDailyRewardCommand>();
			Instance.Register<ConsumeCalendarRewardCommand>();
			Instance.Register<AdvanceCalendarToNextMonthCommand>();
			Instance.Register<DefenseChestClaimCommand>();
			Instance.Register<RepairAllCardsCommand>();
			Instance.Register<FuseCardCommand>();
			Instance.Register<FavoriteCardCommand>();
			Instance.Register<PurchaseInternalWallCommand>();
			Instance.Register<SocketBoostCardCommand>();
			Instance.Register<ConsumePlayerXPCommand>();
			Instance.Register<RunMultiplayerJittCommand>();
			Instance.Register<InitiateGameFeedQuestCommand>();
			Instance.Register<UpdateCampaignCelebrationCommand>();
			Instance.Register<ClaimLeaderboardPeriodRewards>();
			Instance.Register<RewardChestClaimCommand>();
			Instance.Register<RewardChestStartUnlockCommand>();
			Instance.Register<ClaimOverflowPackCommand>();
			Instance.Register<AcknowledgeTaskCompletionsCommand>();
			Instance.Register<AcknowledgeSuggestGameFeedsCommand>();
			Instance.Register<FindPVPOpponentCommand>();
			Instance.Register<ConsumePVPOpponentCommand>();
			Instance.Register<SyncTrophiesCommand>();
			Instance.Register<RemoveAllCardsFromFoundationCommand>();
			Instance.Register<UndoRemoveFromFoundationCommand>();
			Instance.Register<PlaceCardOnFoundationCommand>();
			Instance.Register<RemoveCardFromFoundationCommand>();
			Instance.Register<PurchaseShopGiftCommand>();
			Instance.Register<SendGiftsCommand>();
			Instance.Register<ClaimMailGiftCommand>();
			Instance.Register<ClaimPlayerGiftCommand>();
			Instance.Register<ChangeNameCommand>();
			Instance.Register<SyncRecommendedFriendsCommand>();
			Instance.Register<ProcessRotatingShopCommand>();
			Instance.Register<UpdateLastKnownShopItemsCommand>();
			Instance.Register<UpdateCardPipsCommand>();
			Instance.Register<CreateGuildCommand>();
			Instance.Register<SyncGuildMembershipCommand>();


			// Feed, replay sharing and ID increment commands, plus the FeedMessage type, are
			// registered here.
			Instance.Register<ShareGameFeedCommand>();
			Instance.Register<ShareReplayCommand>();
			Instance.Register<IncrementMarketIDCommand>();
			Instance.Register<IncrementGiftSessionIDCommand>();
			Instance.Register<FeedMessage>();

			// Debug commands are registered with no condition, just like every other entry. They
			// are therefore always present in the shared registry.
			Instance.Register<DebugCheatUsedCommand>();
			Instance.Register<DebugSyncCheckCommand>();
			Instance.Register<DebugSetDebugPlayerFlagCommand>();
			Instance.Register<DebugAddCalendarDayCommand>();
			Instance.Register<DebugAddHourCommand>();
			Instance.Register<DebugAddCardCommand>();
			Instance.Register<DebugUnlockTroopsCommand>();
			Instance.Register<DebugUnlockBattleCardsCommand>();
			Instance.Register<DebugDeleteBuildingCommand>();
			Instance.Register<DebugInstantWinLocalBattle>();
			Instance.Register<DebugModifyPlayerXpCommand>();
			Instance.Register<DebugModifyResourcesCommand>();
			Instance.Register<DebugPlaceBuildingCommand>();
			Instance.Register<DebugPlaceSandboxBuildingCommand>();
			Instance.Register<DebugAttackSelfCommand>();
			Instance.Register<DebugQuestCommand>();
			Instance.Register<DebugUnlockSpellCardsCommand>();
			Instance.Register<DebugUnlockBuildingCardsCommand>();
			Instance.Register<DebugUnlockConsumableCardsCommand>();
			Instance.Register<DebugModifyAutoTownLevelCommand>();

		}
	}
}
