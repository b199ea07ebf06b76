using EVVONEX.Core;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    [Conditional("UNITY_EDITOR")]
    [Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    public sealed class ProtoQuestReferenceAttribute : ProtoDataReferenceAttribute
    {
        public ProtoQuestReferenceAttribute()
        {
        }
    }
        
    //------------------------------------------------------
    /// <summary>
    /// A node used to setup progress and requirements for Quests.
    /// Is also used to test when a player has met UX Conditions as well as Quest Conditions
    /// </summary>
    public sealed class ProtoQuestLogicNode : IStreamSerializable
    {
        public enum LogicType
        {
            And,                            // All child ProtoQuestLogicNodes must be true
            Or,                             // Only one child ProtoQuestLogicNode must be true
            Counter,                        // SComplete if Counter has reached MaxValue.

            Quest,                          //See if a quest is complete
            Building,                       //See if a building has reached the required level and count

            PlayerLevel,                    //Check on the level of the player
            TempleLevel,                    //Check on the level of the temple
            ResourceAmount,                 //Check on the amount of a resource  (May never be implemeneted because we might not have a cap on amounts)
            TrainedUnits,                   //Check on the amount of Trained Units
            UnitUnlocked,                   // Check to see if a specific unit is unlocked
            CardSocketed,                   //Check to see if a specific unit power is socketted
            Not,                            // Children must be false
            True,                           // Always evaluates to true, used for testing purposes
            False,                          // Always evaluates to false, used for testing purposes

            //  For the next three logic nodes we need to check the UXQuestGiver nodes for pass and this might not always 
            // be the first time each is tested
            UXDialogFocus,                  // Check if the QuestGiver has one of its UX Dialogs Focused
            UXDialogOpen,                   // CHeck if a UX Dialog from a QuestGiver is open
            UXDialogClosed,                 // Check if a UX Dialog from a QuestGiver has been closed

            // UX Hints
            FTUEComplete,                   // The FTUE is complete
            God,                            // A specific god is active
            GodLocked,                      // A god is not unlocked yet
            InBuildMode,                    // True if we are in build mode (viewing layout and/or buildings)
            ReturningFromBattle,            // True if we return from battle while this is being tested
            NotReturningFromBattle,         // True if we are not returning from battle while this is being tested
            TimeElapsed,                    // Sees if some time has elapsed since the quest was activated (need to use FixedPointNumbers for serialization)
            NotFollowingAnyone,             // Not following another player
            InGuild,                        // In a guild

            SharedCardUsedInBattle,
            NumInteriorWallsPlaced,         // Checks to see how many house tiles the player has placed
            CardShared,                     // A card from another player has been borrowed
            NoJitFTUEBlockers,              // Just In Time FTUE is not moving the player forward while this is being tested
        }

        static private int sUID = 1;

        public LogicType    NodeType;
        public List<ProtoQuestLogicNode>    Children;                                               // Used with And & Or
        public ProtoId      QuestToCompleteId = ProtoId.Null;                           // used with Quest

        public string       CounterToComplete;                                                      // Used with Counter
        public RTSResource  ResourceType = RTSResource.cMaxResources;                               // Used ResourceAmount

        private string mStringData;                                                                 // used with UXDialog tests  (also name of god with God type tests)
        public  ProtoId      mLockedGod;                                                            // used with GodLocked

        public int          mLevel;                                                                 //used with PlayerLevel & TempleLevel
        public int          UID;                                                                    // Unique ID that is set when this quest logic node is copied

        public string       mUnitFamily;                                                            // Used with Building & CardSocketed tests
        public int          mUnitLevel;                                                             // Used with Building & CardSocketed tests
        public int          mUnitCount;                                                             // Used with Building & CardSocketed tests
        public int          mInteriorWallCount;                                                     // User for tracking usage of house tiles
        public ProtoId      UnitUnlockedCardId = ProtoId.Null;                          // Used with UnitUnlockedCardId tests

        public FixedPointNumber mTimeElapsed;                                                       // used with TimeElapsed 

        /// <summary>
        /// Just used for loading
        /// </summary>
        public ProtoQuestLogicNode()
        {
            // Every construction takes the next value of the static counter, so nodes built before
            // loading finishes get UIDs that Load later overwrites.
            UID = sUID++;
        }
        //------------------------------------------------------
        public ProtoQuestLogicNode(LogicType type)
        {
            NodeType = type;
            UID     = sUID++;
        }
        //------------------------------------------------------
        public ProtoQuestLogicNode(ProtoQuestLogicNode q)
        {
            // The copy takes type, counter, quest, level, unit and time fields, as well as the
            // string data, resource type, locked god, interior wall count and unlocked card id.
            NodeType                = q.NodeType;
            CounterToComplete       = q.CounterToComplete;
            QuestToCompleteId       = q.QuestToCompleteId;              // the proto isn't set yet, but I'm hoping this proto doesn't contain ProtoId's that need to setup
            mLevel                  = q.mLevel;
            mUnitFamily             = q.mUnitFamily;
            mUnitLevel              = q.mUnitLevel;
            mUnitCount              = q.mUnitCount;
            mTimeElapsed            = q.mTimeElapsed;
            mStringData             = q.mStringData;
            ResourceType            = q.ResourceType;
            mLockedGod              = q.mLockedGod;
            mInteriorWallCount      = q.mInteriorWallCount;
            UnitUnlockedCardId      = q.UnitUnlockedCardId;

            // Children are copied deeply. Each copied child takes a fresh UID, so UX pass records
            // kept by UID never carry over to the copy.
            if (q.Children != null)
            {
                Children = new List<ProtoQuestLogicNode>();
                foreach (ProtoQuestLogicNode node in q.Children)
                {
                    ProtoQuestLogicNode newNode = new ProtoQuestLogicNode(node);
                    Children.Add(newNode);
                }
            }

            // The copy takes a new UID instead of the source's, so a copy and its source are
            // tracked apart in the UX passed set.
            UID                     = sUID++;
        }
        public string DialogName
        {
            get     { return mStringData; }
        }
        public string GodName
        {
            get     { return mStringData; }
        }
        //------------------------------------------------------
        /// <summary>
        /// Recursive function to find out if this node and it's children are 'true'/complete.  Parent nodes will evaluate
        /// their children to determine node completeness
        /// </summary>
        public bool IsNodeComplete(RTSBuilderSim sim, QuestInstance instance, bool ignoreUXLogic = false)
        {
            switch (NodeType)
            {
                case LogicType.And:
                {
                    // An And with no children, or with null children, counts as complete.
                    if (Children != null && Children.Count > 0)
                    {
                        foreach (ProtoQuestLogicNode child in Children)
                        {
                            if (child.IsNodeComplete(sim, instance, ignoreUXLogic) == false)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                case LogicType.Not:
                {
                    // A Not with no children breaks out and ends in the final return false. An
                    // empty Or, by contrast, returns true.
                    if (Children != null && Children.Count > 0)
                    {
                        foreach (ProtoQuestLogicNode child in Children)
                        {
                            if (child.IsNodeComplete(sim, instance, ignoreUXLogic) == true)
                            {
                                return false;
                            }
                        }
                        // Not succeeds only when every child is false. For children A and B it
                        // acts as NOR, not as "not A and B".
                        return true;
                    }
                    break;
                }
                case LogicType.Or:
                {
                    if (Children != null && Children.Count > 0)
                    {
                        foreach (ProtoQuestLogicNode child in Children)
                        {
                            if (child.IsNodeComplete(sim, instance, ignoreUXLogic) == true)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    // An Or with no children counts as complete, the same as an empty And.
                    return true;
                }
                case LogicType.Counter:
                {
                    // Counters live on the quest instance. Activation checks pass a null instance,
                    // so a Counter node there always fails.
                    if (instance == null)
                    {
                        BFDebug.Assert("Counter node used in quest activation criteria.  Don't do that.");
                        return false;
                    }
                    bool result = instance.IsCounterComplete(CounterToComplete);
                    return result;
                }
                case LogicType.Quest:
                {
                    // This case has no sim null check, unlike the Building and level cases, so the
                    // caller must pass a sim.
                    bool result = sim.QuestManager.IsQuestCompleted(QuestToCompleteId);
                    {
                        return result;
                    }
                }
                case LogicType.Building:
                {
                    if (sim == null)
                    {
                        return false;
                    }

                    List<RTSBuilderObject> list = sim.GetBuildingsWithFamily(mUnitFamily);
                    if (list == null)
                    {
                        return false;
                    }

                    int validCount = 0;
                    foreach (RTSBuilderObject building in list)
                    {
                        // Buildings still under construction never count, even when their star
                        // level already meets the requirement.
                        if (building.IsUnderConstruction == false)
                        {
                            // The level requirement compares against the building's Stars. A
                            // building counts when it has at least mUnitLevel stars.
                            if (building.ProtoBuilding.Stars >= mUnitLevel)
                            {
                                validCount++;
                            }
                        }
                    }
                    
                    // A mUnitCount of zero passes even with no matching buildings. However, a null
                    // list from the sim still returns false before this check.
                    return validCount >= mUnitCount;
                }
                case LogicType.TempleLevel:
                {
                    if (sim == null)
                    {
                        return false;
                    }
                    int templeLevel = sim.GetTempleLevel();
                    return mLevel <= templeLevel;
                }
                case LogicType.PlayerLevel:
                {
                    if (sim == null)
                    {
                        return false;
                    }
                    int playerLevel = RTSData.LoadedData.GetPlayerRankForXp(sim.PlayerXp).Level; 
                    return mLevel <= playerLevel;
                }
                case LogicType.ResourceAmount:
                {
                    if (sim == null)
                    {
                        return false;
                    }
                    // The resource amount is cut to int before the compare. mUnitCount holds the
                    // required amount for this node type.
                    int resources = sim.GetResourceAmount(ResourceType).ToInt();
                    return resources >= mUnitCount;
                }
                case LogicType.UnitUnlocked:
                {
                    if (sim == null || UnitUnlockedCardId.IsNull == true)
                    {
                        return false;
                    }
                    RTSCardInstanceData playerOwnedCard = sim.CardManager.GetFirstInstanceofProtoID(UnitUnlockedCardId);
                    return playerOwnedCard != null;
                }
                case LogicType.TrainedUnits:
                {
                    // TrainedUnits reads its fields in Load but always evaluates to false.
                    return false;
                }
                case LogicType.CardShared:
                {
                    // From here on the cases read sim members without checking sim for null.
                    return sim.SharedCard.IsNotNull;
                }
                case LogicType.NoJitFTUEBlockers:
                {
                    return !sim.QuestManager.AnyJitFTUEBlockers;
                }
                case LogicType.SharedCardUsedInBattle:
                {
                    return sim.FriendCardUsed;
                }
                case LogicType.True:
                {
                    return true;
                }
                case LogicType.False:
                {
                    return false;
                }
                case LogicType.FTUEComplete:
                {
                    return sim.QuestManager != null ? sim.QuestManager.IsFTUEComplete : false;
                }
                case LogicType.UXDialogFocus:
                case LogicType.UXDialogOpen:
                case LogicType.UXDialogClosed:
                case LogicType.InBuildMode:
                case LogicType.ReturningFromBattle:
                case LogicType.NotReturningFromBattle:
                case LogicType.TimeElapsed:
                case LogicType.NotFollowingAnyone:
                case LogicType.InGuild:
                {
                    // When UX logic is ignored, every UX and state node counts as passed. An Or
                    // that also holds a failing real condition can then still pass.
                    if (ignoreUXLogic)
                    {
                        return true;
                    }
                    // These nodes are not computed here. They pass only after the quest manager
                    // has recorded this node's UID, so the UID must match the one it recorded.
                    return sim.QuestManager.mUXLogicNodePassed.Contains(UID);
                }
                case LogicType.NumInteriorWallsPlaced:
                {
                    return sim.NumUsedInteriorWalls >= mInteriorWallCount;
                }
                case LogicType.God:
                {
                    // mStringData doubles as the god name for God nodes and as the dialog name for
                    // UX dialog nodes.
                    return sim.GetCurrentGodName() == GodName;
                }
                case LogicType.GodLocked:
                {
                    return !sim.GodManager.GodUnlocked(mLockedGod.Proto as ProtoGod);
                }
                // CardSocketed reaches this default, asserts, and returns false.
                default:
                {
                    BFDebug.Assert("Invalid node type");
                    break;
                }
            }
            return false;
        }
        //------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("ProtoQuestLogicNode can not be serialized on device");
        }        
        //------------------------------------------------------
        public void Load(BinaryReader reader)
        {
            // The node type decides which fields follow in the stream. The order of the enum
            // values must therefore match the data, and any new value must be added at the end.
            NodeType = (LogicType)reader.Read7BitEncodedInt32();

            if (NodeType == LogicType.And || NodeType == LogicType.Or || NodeType == LogicType.Not)
            {
                // Child nodes are read recursively, each with its own trailing UID.
                Children = reader.ReadList<ProtoQuestLogicNode>(null);
            }
            else if (NodeType == LogicType.Counter)
            {
                CounterToComplete = reader.ReadString();
            }
            else if (NodeType == LogicType.Quest)
            {
                QuestToCompleteId = reader.Read<ProtoId>();
            }
            else if (NodeType == LogicType.Building)
            {
                mUnitFamily = reader.ReadString();
                mUnitLevel  = reader.Read7BitEncodedInt32();
                mUnitCount  = reader.Read7BitEncodedInt32();
            }
            else if(NodeType == LogicType.PlayerLevel || NodeType == LogicType.TempleLevel)
            {
                mLevel = reader.Read7BitEncodedInt32();
            }
            else if (NodeType == LogicType.ResourceAmount)
            {
                ResourceType  = reader.ReadRTSResource();
                mUnitCount = reader.Read7BitEncodedInt32();
            }
            else if (NodeType == LogicType.UnitUnlocked)
            {
                UnitUnlockedCardId = reader.Read<ProtoId>();
            }
            else if (NodeType == LogicType.TrainedUnits)
            {
                mUnitFamily = reader.ReadString();
                mUnitLevel  = reader.Read7BitEncodedInt32();
                mUnitCount  = reader.Read7BitEncodedInt32();
            }
            else if (NodeType == LogicType.UXDialogClosed || NodeType == LogicType.UXDialogOpen || NodeType == LogicType.God || NodeType == LogicType.UXDialogFocus)
            {
                // InBuildMode, ReturningFromBattle, NotReturningFromBattle, NotFollowingAnyone,
                // InGuild, CardShared and the other parameterless types read no payload and go
                // straight to the UID.
                mStringData = reader.ReadString();
            }
            else if(NodeType == LogicType.CardSocketed)
            {
                mUnitFamily = reader.ReadString();
            }
            else if(NodeType == LogicType.TimeElapsed)
            {
                mTimeElapsed = reader.Read<FixedPointNumber>();
            }
            else if(NodeType == LogicType.GodLocked)
            {
                mLockedGod = reader.Read<ProtoId>(mLockedGod);
            } 
            else if(NodeType == LogicType.NumInteriorWallsPlaced)
            {
                mInteriorWallCount = reader.Read7BitEncodedInt32();
            }
            // The UID stored in the data replaces the one handed out by the constructor. The
            // static counter does not advance past it, so later constructions can repeat a loaded
            // UID.
            UID = reader.Read7BitEncodedInt32();
        }
        //------------------------------------------------------
        public static void ResetUID()
        {
            // Resetting allows UIDs to restart from 1, for example before data is reloaded. Nodes
            // still alive from before can then share UIDs with new ones.
            sUID = 1;
        }
    }
}
