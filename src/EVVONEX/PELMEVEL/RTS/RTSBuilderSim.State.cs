/*
 * Creates and restores the whole builder town. ResetPlayerData builds a new town from a map and a
 * seed. It clears every collection and counter, creates the managers and links them back to this
 * sim, and gives each ordinary placed building its own card instance. It then sets up the army,
 * resource caps, foundations and god powers. Save writes the player, resources, building ids, wall
 * and expansion data, then each manager through the registry. Load must read the same fields in
 * the same order, then rebuild the grid and building list from the instance table and reconnect
 * the managers before both paths recompute caps and placements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        #region New player

        /// <summary>
        /// Makes a fresh town for a player: the clock at now, the random streams from seed, the
        /// managers, and the map's buildings (foundations, expansion land, the temple and the
        /// buildings placed on it, each with its own card instance). Resources start empty.
        /// temporary marks a town that is never saved (a generated opponent).
        /// </summary>
        public void ResetPlayerData(DateTime now, long seed, long bfid, string sessionId, ProtoMap map, bool temporary)
        {
            Now = now;
            mFirstUseTime = now;
            // Both random streams come from seed, the slot machine one after an XOR with a fixed
            // constant so it starts from a different seed than Rand; the same seed always gives
            // the same streams.
            Rand = new EVVONEX.Core.Random(seed);
            mSlotMachineRand = new EVVONEX.Core.Random(seed ^ 0x5DEECE66DL);
            isTemporary = temporary;

            // Everything from a previous town is dropped here, including queued commands, the
            // grid, the instance table and the undo cache, so calling this on a sim in use
            // discards its state.
            Commands.Clear();
            InstanceTable = new InstanceTable();
            Grid = new MapGrid(this, map, true);
            Buildings.Clear();
            BusyBuildings.Clear();
            // -1 means no temple is associated; the placement loop below takes the first temple
            // building it meets.
            mAssociatedTemple = -1;
            mAssociatedWall = ProtoId.Null;
            mBoostCard = ProtoId.Null;
            mClearedExpansionIds.Clear();
            mClearedExpansionTypesOwned.Clear();
            mHasPlacedFoundationsAndExpansions = false;
            InteriorWallsNorth.Clear();
            InteriorWallsEast.Clear();
            InteriorWallsSouth.Clear();
            InteriorWallsWest.Clear();
            NumInteriorWallsPurchased = 0;
            ClearUndoCache();
            // Every resource slot starts at zero; only the caps are recomputed later, by
            // UpdateResourceCaps.
            for (int i = 0; i < cMaxBuilderResources; i++)
            {
                Resources[i] = FixedPointNumber.Zero;
            }

            mPlayerXp = 0;
            mPlayerDebugFlags = new BitSet();
            NextAllowedTempleSwitch = DateTime.MinValue;

            // Managers that hold mSimulation get the back-reference right after construction; Load
            // sets the same links again after reading them.
            mPlayer = new RTSPlayer(this, bfid);
            CardManager = new RTSCardManager();
            CardManager.mSimulation = this;
            QuestManager = new QuestManager();
            QuestManager.mSimulation = this;
            GodManager = new GodManager();
            AttackRecordManager = new AttackRecordManager();
            AttackRecordManager.mSimulation = this;
            mRewardChestManager = new RewardChestManager();
            mRewardChestManager.mSimulation = this;
            ScheduledEventManager = new ScheduledEventManager(this);
            ExperimentManager = new ExperimentManager();
            MigrationManager = new MigrationManager();
            MigrationManager.mSimulation = this;
            SimStats = new SimStats(this);
            AmbientManager = new AmbientManager();
            Army = new RTSArmy();
            // The deck's first slot is the god power's; the temple's god fills it below.
            Army.BattleDeck.Add(ProtoId.Null);

            ProtoBuilding templeProto = null;
            foreach (ProtoMap.BuildingPlacementData placed in map.PlacedBuildings)
            {
                // Every placed building is filled in, including foundations, expansion blockers
                // and walls; only the card linking below skips those.
                RTSBuilderObject building = FillBuilding(placed.RuntimeCardReference, placed.Position.ToFVector2(), false);
                ProtoCard card = placed.RuntimeCardReference.CardProto;
                // A building gets no card instance when its card or building proto is missing, or
                // when it is a foundation, an expansion blocker or a wall.
                if (card == null || building.ProtoBuilding == null || building.ProtoBuilding.IsFoundation || building.IsExpansionBlocker || building.IsWall)
                {
                    continue;
                }

                // Each kept building gets its own instance with the map's star count, linked both
                // ways: the building stores the card id and the card lists the building's instance
                // id.
                RTSCardInstanceData instance = new RTSCardInstanceData(card.Id);
                instance.SetStar(placed.RuntimeCardReference.Stars, this);
                CardManager.AddCardInstance(instance);
                building.AssociatedCard = instance.CardId;
                instance.AssociatedInstanceIds.Add(building.InstanceID);

                // Only the first temple found is associated; later temples still get cards, and
                // templeProto stays null when the map places no temple.
                if (mAssociatedTemple == -1 && IsTempleBuilding(building))
                {
                    mAssociatedTemple = building.InstanceID;
                    templeProto = building.ProtoBuilding;
                }
            }

            // The deck holds every slot of the temple's level (the army pads it).
            Army.AssignProtosFromCards(CardManager);

            // These run after the loop because they read the buildings, cards and temple it
            // produced.
            UpdateResourceCaps();
            FillBuilderWithExpansionsAndFoundations();
            UpdateGodPowersFromTemple(templeProto);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The whole town through the sim registry, base-64 encoded.
        /// </summary>
        public string SerializeToBase64()
        {
            // The sim goes through the registry as an RTSSimulation, so Load is reached the same
            // way when the string is decoded.
            return SimSerializationTypeRegistry.Instance.SerializeAndBase64Encode((registry, writer) => registry.Write<RTSSimulation>(writer, this));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            // Base data comes first, then the version; Load reads in the same order, so a field
            // added here must be added at the same place in Load.
            base.Save(registry, writer);
            writer.Write(cVersion);

            // Only the map's id is stored; Load resolves it back to its ProtoMap.
            writer.Write(Grid.ProtoMap.Id);
            registry.Write(writer, mPlayer);
            writer.Write(mPlayerXp);
            for (int i = 0; i < cMaxBuilderResources; i++)
            {
                writer.Write(Resources[i]);
            }

            // Buildings are saved as instance ids only; Load looks each id up in the instance
            // table to rebuild the list and the grid.
            List<int> buildingIds = new List<int>(Buildings.Count);
            for (int i = 0; i < Buildings.Count; i++)
            {
                buildingIds.Add(Buildings[i].InstanceID);
            }

            writer.WriteList(buildingIds);
            writer.Write(mAssociatedTemple);
            writer.Write(mAssociatedWall);
            writer.Write(mBoostCard);
            writer.WriteList(mClearedExpansionIds);
            // Keys and values are written by the two lambdas; Load reads keys as ProtoId and
            // values as Int32, so both sides must keep these types.
            writer.WriteDictionary(mClearedExpansionTypesOwned, (w, k) => w.Write(k), (w, v) => w.Write(v));
            writer.WriteList(InteriorWallsNorth);
            writer.WriteList(InteriorWallsEast);
            writer.WriteList(InteriorWallsSouth);
            writer.WriteList(InteriorWallsWest);
            writer.Write(NumInteriorWallsPurchased);
            writer.Write(NumberOfNameChanges);
            writer.Write(NextAllowedTempleSwitch);
            writer.Write(mFirstUseTime);
            writer.Write(mFTUEStage);
            writer.WriteBitSet(mPlayerDebugFlags);
            writer.Write(isTemporary);

            // Managers go last, in a fixed order that Load mirrors one for one.
            registry.Write(writer, CardManager);
            registry.Write(writer, QuestManager);
            registry.Write(writer, GodManager);
            registry.Write(writer, AttackRecordManager);
            registry.Write(writer, mRewardChestManager);
            registry.Write(writer, ScheduledEventManager);
            registry.Write(writer, ExperimentManager);
            registry.Write(writer, MigrationManager);
            registry.Write(writer, SimStats);
            registry.Write(writer, AmbientManager);
            registry.Write(writer, Army);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            // Only the current version is read: an older one raises an assert and returns right
            // after base.Load, leaving the rest of the sim as it was.
            ushort version = reader.ReadVersion(cVersion);
            if (version < cVersion)
            {
                BFDebug.Assert("RTSBuilderSim.Load: version {0} is older than {1}", version, cVersion);
                return;
            }

            // The map proto is held until the grid is rebuilt below, after all managers are read.
            ProtoMap map = (ProtoMap)reader.Read<ProtoId>().Proto;
            mPlayer = registry.Read<RTSPlayer>(reader);
            mPlayerXp = reader.ReadInt32();
            for (int i = 0; i < cMaxBuilderResources; i++)
            {
                Resources[i] = reader.Read<FixedPointNumber>();
            }

            List<int> buildingIds = reader.ReadList(new List<int>());
            mAssociatedTemple = reader.ReadInt32();
            mAssociatedWall = reader.Read<ProtoId>();
            mBoostCard = reader.Read<ProtoId>();
            reader.ReadList(mClearedExpansionIds);
            // This dictionary is created anew with ProtoId.Comparer for its keys, while the lists
            // around it are read into the existing collections.
            mClearedExpansionTypesOwned = reader.ReadDictionary(r => r.Read<ProtoId>(), r => r.ReadInt32(), null, ProtoId.Comparer);
            reader.ReadList(InteriorWallsNorth);
            reader.ReadList(InteriorWallsEast);
            reader.ReadList(InteriorWallsSouth);
            reader.ReadList(InteriorWallsWest);
            NumInteriorWallsPurchased = reader.ReadInt32();
            NumberOfNameChanges = reader.ReadInt32();
            NextAllowedTempleSwitch = reader.ReadDateTime();
            mFirstUseTime = reader.ReadDateTime();
            mFTUEStage = reader.ReadInt32();
            mPlayerDebugFlags = reader.ReadBitSet(new BitSet());
            isTemporary = reader.ReadBoolean();

            CardManager = registry.Read<RTSCardManager>(reader);
            QuestManager = registry.Read<QuestManager>(reader);
            GodManager = registry.Read<GodManager>(reader);
            AttackRecordManager = registry.Read<AttackRecordManager>(reader);
            mRewardChestManager = registry.Read<RewardChestManager>(reader);
            ScheduledEventManager = registry.Read<ScheduledEventManager>(reader);
            ExperimentManager = registry.Read<ExperimentManager>(reader);
            MigrationManager = registry.Read<MigrationManager>(reader);
            SimStats = registry.Read<SimStats>(reader);
            AmbientManager = registry.Read<AmbientManager>(reader);
            Army = registry.Read<RTSArmy>(reader);

            // The grid and the building list are rebuilt from the loaded instances.
            Grid = new MapGrid(this, map, true);
            Buildings.Clear();
            // An id with no building in the instance table is skipped instead of failing the load;
            // each found building is pointed back to this sim before joining the list and the
            // grid.
            for (int i = 0; i < buildingIds.Count; i++)
            {
                RTSBuilderObject building = InstanceTable.GetBuildingByInstanceID(buildingIds[i]);
                if (building == null)
                {
                    continue;
                }

                building.BuilderSim = this;
                Buildings.Add(building);
                Grid.Add(building);
            }

            // Each loaded manager that keeps mSimulation is reconnected as in ResetPlayerData,
            // with a null check first.
            if (CardManager != null)
            {
                CardManager.mSimulation = this;
            }

            if (QuestManager != null)
            {
                QuestManager.mSimulation = this;
            }

            if (mRewardChestManager != null)
            {
                mRewardChestManager.mSimulation = this;
            }

            if (AttackRecordManager != null)
            {
                AttackRecordManager.mSimulation = this;
            }

            if (MigrationManager != null)
            {
                MigrationManager.mSimulation = this;
            }

            // SimStats gets the sim through PostDeserialize rather than a field.
            if (SimStats != null)
            {
                SimStats.PostDeserialize(this);
            }

            // These run only once every manager and building is in place.
            PostDeserialize();
            UpdateResourceCaps();
            // The flag is cleared as in ResetPlayerData before foundations and expansions are
            // placed on the freshly built grid.
            mHasPlacedFoundationsAndExpansions = false;
            FillBuilderWithExpansionsAndFoundations();
        }

        #endregion
    }
}
