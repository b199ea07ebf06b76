/*
 * Records and replays a battle. It pairs the SimulationFilm kept by the base class with the
 * GeneratedBattle the battle started from, plus optional validation data, and saves and loads
 * these through the serialization registry in a fixed order. Create attaches a fresh film to a
 * battle sim before any command is scheduled. When recording stops, it keeps a snapshot of each
 * team's surviving count and, for every active unit, its proto, position and spawn time. The
 * nested results type compares two such snapshots unit by unit, and the nested validation type
 * checks stored summary figures against a BattleSummary field by field.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using System.IO;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /*
        The battle sim replay is a wrapper around a SimulationFilm that is recorded inside a real battle.
        The wrapper loads up all of the data needed to run fast-forward battle playback, e.g., initial state,
        sim seed, commands issued, anything else that isn't straightforward rendering.

        You can create a battle sim replay by doing the following before any commands are scheduled, e.g.:

            - battleSim.SetFilmRecording(new SimulationFilm());
            - battleSim.FilmRecording.StartTime = battleSim.Summary.StartTime;

        Then, to create a replay, you do:

            - battleReplay = new BattleSimReplay(battleSim.GeneratedBattle, battleSim.FilmRecording);

        Finally, it can be serialized via the registry.
    */
    public sealed class BattleSimReplay : SimulationReplay
    {
        /// <summary>
        /// Snapshot taken in OnStopRecording. It stays null if recording never stopped on this
        /// instance or the sim was not an RTSBattleSim, and OnDetachFromPlayback returns right
        /// after its base call while it is null.
        /// </summary>
        BattleSimReplayResults mRecordingResults;
        /// <summary>
        /// Summary figures written and read after InitialState in Save and Load. Nothing in this
        /// class sets it other than Load.
        /// </summary>
        public BattleReplayValidationData mValidationData;


        #region Initialization

        /// <summary>
        /// Used before Load fills the instance. Until then InitialState is null, so
        /// IsValidForPlayback reports false.
        /// </summary>
        public BattleSimReplay()
        {
        }

        public BattleSimReplay(GeneratedBattle generated, SimulationFilm film)
            : base(film)
        {
            InitialState = generated;
        }

        /// <summary>
        /// Copy used by Clone. Only the base state and InitialState carry over, so mValidationData
        /// and mRecordingResults are null on the copy.
        /// </summary>
        BattleSimReplay(BattleSimReplay src)
            : base(src)
        {
            InitialState = src.InitialState;
        }

        #endregion Initialization

        #region Public Methods

        /// <summary>
        /// Battle the playback starts from. It is set by the constructor, by Load or by
        /// OverrideInitialStateWithStateFromSim, and Save writes it right after the base data and
        /// version.
        /// </summary>
        public GeneratedBattle InitialState
        {
            get;
            private set;
        }

        public override SimulationReplay Clone()
        {
            return new BattleSimReplay(this);
        }

        public void SetValidationFromSummary(BattleSummary summary)
        {
        }

        /// <summary>
        /// Replaces the starting battle without any check. A null argument makes IsValidForPlayback
        /// false.
        /// </summary>
        public void OverrideInitialStateWithStateFromSim(GeneratedBattle initialState)
        {
            InitialState = initialState;
        }

        public override bool IsValidForPlayback // internal use: determines canplay; load corrupt, etc.
        {
            get
            {
                // The base check runs first, so a film that fails its own checks is rejected even
                // when InitialState is present.
                if (!base.IsValidForPlayback)
                    return false;

                if (InitialState == null)
                    return false;

                return true;
            }
        }

        #endregion  Public Methods

        #region Serialization

        const ushort cVersion = 1;

        public override void Save(SerializationTypeRegistry registry, System.IO.BinaryWriter writer)
        {
            // The base data goes first and this class's version follows it, so Load must call
            // base.Load before reading the version. Changing either order would misread the
            // stream.
            base.Save(registry, writer);

            writer.Write(cVersion);
            registry.Write(writer, InitialState);
            registry.Write(writer, mValidationData);
        }

        public override void Load(SerializationTypeRegistry registry, System.IO.BinaryReader reader)
        {
            base.Load(registry, reader);
            var version = reader.ReadVersion(cVersion);
            InitialState = registry.Read<GeneratedBattle>(reader);

            // cVersion is 1, so anything written by Save reaches this branch and the validation
            // data is read; the check ties that read to the version number.
            if (version >= 1)
            {
                mValidationData = registry.Read<BattleReplayValidationData>(reader);
            }
        }

        #endregion Serialization

        #region Overrides

        protected override void OnDetachFromPlayback(RTSSimulation sim)
        {
            base.OnDetachFromPlayback(sim);

            // Nothing more to do when there is no recording snapshot or the replay is being quit.
            if (mRecordingResults == null || sim.IsQuittingReplay)
                return;

            var battleSim = sim as RTSBattleSim;
            if (battleSim == null)
            {
                BFDebug.Assert("sim isn't a BattleSim");
                return;
            }
        }

        protected override void OnStopRecording(RTSSimulation sim)
        {
            base.OnStopRecording(sim);
            // The `as` cast yields null for a sim that is not an RTSBattleSim, and Generate
            // returns null in that case, which leaves mRecordingResults null.
            mRecordingResults = BattleSimReplayResults.Generate(sim as RTSBattleSim);
        }
        #endregion Overrides

        #region Factory

        /// <summary>
        /// Sets up recording on a sim and returns the replay that wraps it. It returns null after
        /// an assert when the sim is null or already has commands scheduled. Because the film is
        /// attached and its StartTime is taken from the summary here, this has to run while
        /// sim.Commands is still empty.
        /// </summary>
        public static BattleSimReplay Create(RTSBattleSim sim)
        {
            if (sim == null)
            {
                BFDebug.Assert("sim != null");
                return null;
            }

            if (sim.Commands.Count != 0)
            {
                BFDebug.Assert("sim.Commands.Count == 0: trying to create a replay after commands have been scheduled");
                return null;
            }

            var film = new SimulationFilm();
            sim.SetFilmRecording(film);
            film.StartTime = sim.Summary.StartTime;

            var rslt = new BattleSimReplay(sim.GeneratedBattle, film);
            return rslt;
        }
        #endregion Factory

        /// <summary>
        /// End-of-battle snapshot used to check that a playback reproduced a recording. It holds
        /// the surviving count for each team and, for each active unit keyed by instance ID, its
        /// proto id, position and spawn finish time.
        /// </summary>
        sealed class BattleSimReplayResults
        {
            #region Data Types

            public struct UnitResultData
            {
                public ProtoId ProtoUnitId;
                public FVector2 Position;
                public TimeSpan SpawnTime;
            }

            #endregion Data Types

            #region Variables

            // this variable is the station for record/playback validation. The rest can be replaced with one or
            // many different variables depending on the metrics the caller would like to track
            public DateTime RealStartTime;
            public int SurvivingAttackerCount;
            public int SurvivingDefenderCount;
            /// <summary>
            /// Keyed by RTSBattleObject.InstanceID, so the same unit in recording and playback is
            /// matched by key and not by enumeration order.
            /// </summary>
            public Dictionary<int, UnitResultData> UnitResults;

            #endregion Variables

            #region Internal Methods

            /// <summary>
            /// The counts come from the Cardinality of each team's unit index set, indexed by
            /// Team.ToBitIndex(). Units are then read from sim.ActiveUnits, and Dictionary.Add
            /// throws if two active units share an InstanceID.
            /// </summary>
            void GenerateUnitResults(RTSBattleSim sim)
            {
                UnitResults = new Dictionary<int, UnitResultData>();
                SurvivingAttackerCount = sim.UnitIndicesByTeam[Team.Attacker.ToBitIndex()].Cardinality;
                SurvivingDefenderCount = sim.UnitIndicesByTeam[Team.Defender.ToBitIndex()].Cardinality;

                foreach (RTSBattleObject obj in sim.ActiveUnits)
                {
                    UnitResultData data = new UnitResultData()
                    {
                        ProtoUnitId = obj.ProtoUnit.Id,
                        Position = obj.Position,
                        SpawnTime = obj.SpawnFinishTime
                    };

                    UnitResults.Add(obj.InstanceID, data);
                }
            }
            #endregion Internal Methods

            #region Public Methods

            /// <summary>
            /// At present, we're basically comparing a floating-point value that is ostensibly a semantically-equivalent
            /// Vector3 value. Everything this function does is kind of a "best effort", really, because we only compare
            /// the resulting Unit x/y cell position (ToVec2i16), and we log out the floating point data if over the same tile.
            /// </summary>
            public static bool Compare(BattleSimReplayResults author, BattleSimReplayResults replay)
            {
                // Starts true and only ever turns false. All three count checks run, so every
                // count difference is asserted before the method gives up.
                bool matched = true;
                if (replay.SurvivingAttackerCount != author.SurvivingAttackerCount)
                {
                    BFDebug.Assert("Replay didn't result with the same attacker count: expected {0}, got {1}", author.SurvivingAttackerCount, replay.SurvivingAttackerCount);
                    matched = false;
                }

                if (replay.SurvivingDefenderCount != author.SurvivingDefenderCount)
                {
                    BFDebug.Assert("Replay didn't result with the same defender count: expected {0}, got {1}", author.SurvivingDefenderCount, replay.SurvivingDefenderCount);
                    matched = false;
                }

                if (replay.UnitResults.Count != author.UnitResults.Count)
                {
                    BFDebug.Assert("Replay didn't result with the same unit count: expected {0}, got {1}", author.UnitResults.Count, replay.UnitResults.Count);
                    matched = false;
                }

                // if our unit results are not the same we can't continue on. Array indexes wouldn't line up.
                if (!matched)
                {
                    BFDebug.Assert("Not checking unit data in replay results due to mentioned underlying count problems");
                    return false;
                }

                using (var writer = new StringWriter())
                {
                    writer.NewLine = "\n"; // make multi-line logs easier to copy out of the console
                    int totalMismatches = 0;

                    // Walks the playback's units and looks each one up in the recording by
                    // instance ID. Recording-only units are not visited, but when the counts are
                    // equal, any such unit means some playback unit must fail its lookup.
                    foreach (KeyValuePair<int, UnitResultData> kv in replay.UnitResults)
                    {
                        // we can just use the index to know that a unit with this expected data has been found. We don't
                        // call the value "replay.UnitResults" because that just makes things confusing when you're looking
                        // at the code log output and it says Expected: actual value, Actual: expected value, etc.
                        int expectedReplayObjectIndex = kv.Key;
                        UnitResultData expectedReplayObject = kv.Value;

                        if (!author.UnitResults.TryGetValue(expectedReplayObjectIndex, out UnitResultData actualAuthorResult))
                        {
                            writer.WriteLine("Unit result mismatch: found a {0} in the playback but not in recording", expectedReplayObject.ProtoUnitId);
                            continue;
                        }

                        // With a different proto, the remaining fields are not compared for this
                        // unit.
                        if (expectedReplayObject.ProtoUnitId != actualAuthorResult.ProtoUnitId)
                        {
                            writer.WriteLine("Unit result mismatch for #{0}/{1}: expected {2}, got {3}", expectedReplayObjectIndex, "ProtoUnit", actualAuthorResult.ProtoUnitId, expectedReplayObject.ProtoUnitId);
                            continue;
                        }

                        // we can lose the RTSBattleObject on this end through validation and World updates.
                        if (expectedReplayObject.SpawnTime != actualAuthorResult.SpawnTime)
                        {
                            // A SpawnTime difference is logged but does not skip the position
                            // checks, so one unit can produce two lines.
                            writer.WriteLine("Unit result mismatch for #{0}/{1}/{2}: expected {3}, got {4}", expectedReplayObjectIndex, actualAuthorResult.ProtoUnitId, "SpawnTime", actualAuthorResult.SpawnTime, expectedReplayObject.SpawnTime);
                        }

                        // The coarse cell comparison runs first. The absolute comparison below
                        // runs only when both positions fall in the same cell, so each unit logs
                        // at most one position line.
                        if (expectedReplayObject.Position.ToVec2i16() != actualAuthorResult.Position.ToVec2i16())
                        {
                            writer.WriteLine("Unit result mismatch for #{0}/{1}/{2}: expected {3}, got {4}", expectedReplayObjectIndex, actualAuthorResult.ProtoUnitId, "Position (cell)", actualAuthorResult.Position.ToVec2i16(), expectedReplayObject.Position.ToVec2i16());
                            continue;
                        }

                        if (expectedReplayObject.Position != actualAuthorResult.Position)
                        {
                            writer.WriteLine("Unit result mismatch for #{0}/{1}/{2}: expected {3}, got {4}", expectedReplayObjectIndex, actualAuthorResult.ProtoUnitId, "Position (absolute)", actualAuthorResult.Position, expectedReplayObject.Position);
                            continue;
                        }

                        // Reached only by units that pass every continue above. That includes a
                        // unit whose only difference was SpawnTime.
                        totalMismatches++;
                    }

                    string unitMismatches = writer.ToString();

                    // Any written line makes the result false, even a SpawnTime-only line.
                    if (unitMismatches.Length > 0)
                    {
                        matched = false;

                        // With 10 playback units and totalMismatches of 8, this gives 8/10 = 0.8,
                        // then 1 - 0.8 = 0.2, which is logged as 20.
                        float matchPercentage = (float)totalMismatches / replay.UnitResults.Count;
                        matchPercentage = 1.0f - matchPercentage;
                        matchPercentage *= 100.0f;

                        BFDebug.Assert("Replay resulted with different unit states: {0}% of units are nondeterministic\nRecording Start: {1}\nPlayback Start: {2}\n{3}",
                            matchPercentage, author.RealStartTime.ToLongTimeString(), replay.RealStartTime.ToLongTimeString(), unitMismatches);
                    }
                }

                return matched;
            }

            /// <summary>
            /// Returns null for a null sim. Otherwise it fills the counts and unit data, then
            /// copies DebugRealStartTime, which Compare prints for both sides.
            /// </summary>
            public static BattleSimReplayResults Generate(RTSBattleSim sim)
            {
                if (sim == null)
                {
                    return null;
                }

                BattleSimReplayResults rslt = new BattleSimReplayResults();
                rslt.GenerateUnitResults(sim);
                rslt.RealStartTime = sim.DebugRealStartTime;
                return rslt;
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Battle outcome figures copied from one BattleSummary and later checked against another.
        /// BattleSimReplay saves them through the registry.
        /// </summary>
        public sealed class BattleReplayValidationData : IRegisteredSerializable
        {
            public int InitialBuildingCount;
            public int BuildingsDestroyed;
            /// <summary>
            /// The initializer keeps this non-null, so Validate works on an instance that was never
            /// filled or loaded.
            /// </summary>
            public Dictionary<ProtoId, int> DestroyedBuildings = new Dictionary<ProtoId, int>();
            public int EarnedVictoryPoints;
            public long WinningBFID;
            public bool AttackerWins;

            #region Serialization

            const ushort cVersion = 1;

            #endregion Serialization

            #region Public Methods

            public void SetFromSummary(BattleSummary summary)
            {
                InitialBuildingCount = summary.InitialBuildingCount;
                BuildingsDestroyed = summary.BuildingsDestroyed;
                // A new dictionary is built from the summary's entries, so later changes to the
                // summary's map do not reach this copy.
                DestroyedBuildings = new Dictionary<ProtoId, int>(summary.DestroyedBuildings);
                EarnedVictoryPoints = summary.EarnedVictoryPoints;
                WinningBFID = summary.WinningBFID;
                AttackerWins = summary.AttackerWins;
            }

            /// <summary>
            /// Clears errors, then appends one "Name (stored,summary) " entry for each field that
            /// differs, and returns false if any entry was added. For example, a stored
            /// EarnedVictoryPoints of 3 against a summary value of 5 appends "EarnedVictoryPoints
            /// (3,5) ". Every field is checked, so errors lists all differences, not just the
            /// first.
            /// </summary>
            public bool Validate(BattleSummary summary, ref string errors)
            {
                bool success = true;
                errors = string.Empty;
                if (InitialBuildingCount != summary.InitialBuildingCount)
                {
                    errors += string.Format("InitialBuildingCount ({0},{1}) ", InitialBuildingCount, summary.InitialBuildingCount);
                    success = false;
                }
                if (BuildingsDestroyed != summary.BuildingsDestroyed)
                {
                    errors += string.Format("BuildingsDestroyed ({0},{1}) ", BuildingsDestroyed, summary.BuildingsDestroyed);
                    success = false;
                }
                if (EarnedVictoryPoints != summary.EarnedVictoryPoints)
                {
                    errors += string.Format("EarnedVictoryPoints ({0},{1}) ", EarnedVictoryPoints, summary.EarnedVictoryPoints);
                    success = false;
                }
                if (WinningBFID != summary.WinningBFID)
                {
                    errors += string.Format("WinningBFID ({0},{1}) ", WinningBFID, summary.WinningBFID);
                    success = false;
                }
                if (AttackerWins != summary.AttackerWins)
                {
                    errors += string.Format("AttackerWins ({0},{1}) ", AttackerWins, summary.AttackerWins);
                    success = false;
                }

                // check map values
                if (DestroyedBuildings.Count != summary.DestroyedBuildings.Count)
                {
                    errors += string.Format("DestroyedBuildings.Count ({0},{1}) ", DestroyedBuildings.Count, summary.DestroyedBuildings.Count);
                    success = false;
                }
                else
                {
                    foreach (var kvp in DestroyedBuildings)
                    {
                        int playbackValue = 0;
                        if (!summary.DestroyedBuildings.TryGetValue(kvp.Key, out playbackValue))
                        {
                            errors += string.Format("DestroyedBuildings pair not found ({0},{1}) ", kvp.Key, kvp.Value);
                            success = false;
                        }
                        else if (kvp.Value != playbackValue)
                        {
                            errors += string.Format("DestroyedBuildings value differes for key {0} ({1},{2}) ", kvp.Key, kvp.Value, playbackValue);
                            success = false;
                        }
                    }
                }
                return success;
            }

            /// <summary>
            /// Writes the version, then the integers in 7-bit variable-length form, the dictionary
            /// and the flag. Load reads them back in exactly this order, so the two methods must
            /// change together.
            /// </summary>
            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.Write(cVersion);
                writer.Write7BitEncodedInt32(InitialBuildingCount);
                writer.Write7BitEncodedInt32(BuildingsDestroyed);
                writer.WriteDictionary(DestroyedBuildings);
                writer.Write7BitEncodedInt32(EarnedVictoryPoints);
                writer.Write7BitEncodedInt64(WinningBFID);
                writer.Write(AttackerWins);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                var version = reader.ReadVersion(cVersion);
                if (version >= 1)
                {
                    InitialBuildingCount = reader.Read7BitEncodedInt32();
                    BuildingsDestroyed = reader.Read7BitEncodedInt32();
                    // The out parameter replaces DestroyedBuildings with the map read from the
                    // stream.
                    reader.ReadDictionary(out DestroyedBuildings);
                    EarnedVictoryPoints = reader.Read7BitEncodedInt32();
                    WinningBFID = reader.Read7BitEncodedInt64();
                    AttackerWins = reader.ReadBoolean();
                }
            }
            #endregion Public Methods
        }
    }
}
