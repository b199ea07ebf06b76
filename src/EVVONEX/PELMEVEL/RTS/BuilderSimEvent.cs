/*
 * Helpers that turn builder-simulation changes into UX events. Each one returns at once when the
 * sim has no UX listener; otherwise it builds one event object, sets Type to a BuilderEvents value
 * cast to int, fills payload fields and passes the event to RaiseSimEvent. Most helpers are
 * extension methods on RTSBuilderSim, while the quest, FTUE, Pandora offer, AI battle and debug
 * FTUE helpers are plain static methods taking RTSSimulation. Listeners read the int back through
 * UxEventType and then downcast to the event class the matching helper built, so they rely on the
 * pairing of type and class set here. The generic RTSBuilderSimEvent reuses InstanceID, ProtoId,
 * Value1-3 and mBoolValue, with meanings that depend on the type.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.Math;


using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

//SIM EVENT FILE
namespace EVVONEX.PELMEVEL.RTS
{
    public static class RTSBuilderEvents
    {
        /// <summary>
        /// Members have no explicit values, so each one's int is its position: Buy is 0, RankUp is
        /// 11 and DebugCompleteFTUE is 39. Type stores that int, so inserting or reordering members
        /// shifts the number of every later member, and any stored or compared raw int then names a
        /// different event.
        /// </summary>
        public enum BuilderEvents
        {
            Buy,
            Place,
            Move,
            Delete,
            BuildingTaskStarted,
            BuildingTaskCompleted,
            Consume,
            Sell,
            ResourcesCollected,
            BuildingUpgradeComplete,
            DebugMessage,
            RankUp,
            CodexChanged,
            CardUpgraded,
            ItemGranted,
            AttackRecordProcessed,
            DebugForcedWin,
            FavorChanged,
            TempleChanged,
            BuildingRotated,
            TempleChangeStarted,
            BuildingSocketChange,
            BuildingSocketSwap,
            WallSocketChange,
            QuestMessage,
            QuestUpdate,
            FTUEComplete,
            TriggerAIBattle,
            DailyRewardsGranted,
            TriggerPveBattle,
            PandorasBoxItemsGranted,
            DefenseChestOpenItems,
            RewardsEarned,
            BattleAbilitiesChanged,
            AmbientExpired,
            AmbientSpawned,
            PandoraFreeOffer,
            CardFusionEvent,
            GodUnlock,
            DebugCompleteFTUE,
        }

        #region Builder Events
        /// <summary>
        /// Value1 carries the expired ambient handle; InstanceID keeps its default of -1.
        /// </summary>
        public static void SimEventAmbientExpired(this RTSBuilderSim sim, int handle)
        {
            // Checking for a listener first means nothing is allocated or raised while no UX is
            // attached; every helper in this class starts with the same check.
            if (!sim.HasUxEventListener)
                return;


            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.AmbientExpired;
            simEvent.Value1 = handle;
            sim.RaiseSimEvent(simEvent);
        }
        
        /// <summary>
        /// InstanceID carries the new id and Value1 the old one; when the caller omits oldId,
        /// Value1 is -1, so a listener can read -1 as no old id given.
        /// </summary>
        public static void SimEventTempleChanged(this RTSBuilderSim sim, int newId, int oldId = -1)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.TempleChanged;
            simEvent.InstanceID = newId;
            simEvent.Value1 = oldId;
            sim.RaiseSimEvent(simEvent);
        }


        /// <summary>
        /// Uses RTSFoundationSwapSimEvent so that both building ids travel in their own fields
        /// instead of sharing InstanceID and a Value slot.
        /// </summary>
        public static void SimEventFoundationSwap(this RTSBuilderSim sim, int buildingA, int buildingB)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSFoundationSwapSimEvent();
            simEvent.Type = (int)BuilderEvents.BuildingSocketSwap;
            simEvent.BuildingA = buildingA;
            simEvent.BuildingB = buildingB;
            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventFoundationChange(this RTSBuilderSim sim, int newId)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.BuildingSocketChange;
            simEvent.InstanceID = newId;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// Carries no payload beyond the type; InstanceID stays -1.
        /// </summary>
        public static void SimEventWallChange(this RTSBuilderSim sim)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.WallSocketChange;
            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventCodexChanged(this RTSBuilderSim sim)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.CodexChanged;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// Builds an RTSCraftSimEvent, not the generic builder event; location defaults to the zero
        /// vector and ambientHandle to -1 when the caller passes neither.
        /// </summary>
        public static void SimEventItemGranted(
            this RTSBuilderSim sim,
            ProtoId ResourcePID,
            RandomItemResult Reward,
            FVector2 location = default(FVector2),
            int ambientHandle = (int)-1)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSCraftSimEvent();
            simEvent.Type = (int)BuilderEvents.ItemGranted;
            simEvent.ProtoId = ResourcePID;
            simEvent.ProtoRandomItem1 = Reward;
            simEvent.location = location;
            simEvent.ambientHandle = ambientHandle;
            sim.RaiseSimEvent(simEvent);
        }

        //this just triggers the monument system to display the items currently spent.
        public static void SimEventPandorasBoxItemsGranted(this RTSBuilderSim sim, List<RandomItemResult> rewards, ProtoId ChestId, List<RandomItemResult> firstTimeRewards = null) 
        {
            if (!sim.HasUxEventListener)
                return;

            // The event holds the same list objects the caller passed, not copies;
            // FirstTimeRewards stays null when it is not passed.
            var simEvent = new RTSPandorasBoxItemsGrantedSimEvent();
            simEvent.Type = (int)BuilderEvents.PandorasBoxItemsGranted;
            simEvent.Rewards = rewards;
            simEvent.FirstTimeRewards = firstTimeRewards;
            simEvent.ProtoChestId = ChestId;
            sim.RaiseSimEvent(simEvent);
        }


        public static void SimEventBattleAbilitiesChanged(this RTSBuilderSim sim)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.BattleAbilitiesChanged;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// The reward id goes in ProtoId; InstanceID stays -1.
        /// </summary>
        public static void SimEventDailyRewardGranted(this RTSBuilderSim sim, ProtoId DailyRewardId)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.DailyRewardsGranted;
            simEvent.ProtoId = DailyRewardId;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// Raises the CardUpgraded type, the same one SimEventCardUpgraded uses. This helper also
        /// sets InstanceID to the associated instance, while SimEventCardUpgraded leaves it at -1,
        /// and that field is the only one that tells the two apart.
        /// </summary>
        public static void SimEventSocketedCardChanged(this RTSBuilderSim sim, ProtoId protoId, int associatedInstanceId)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.CardUpgraded;
            simEvent.InstanceID = associatedInstanceId;
            simEvent.ProtoId = protoId;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// mBoolValue carries selectAfterPlacement; InstanceID and ProtoId identify the placed
        /// object.
        /// </summary>
        public static void SimEventPlace(this RTSBuilderSim sim, int instanceID, ProtoId protoId, bool selectAfterPlacement)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.Place;
            simEvent.InstanceID = instanceID;
            simEvent.ProtoId = protoId;
            simEvent.mBoolValue = selectAfterPlacement;
            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventDelete(this RTSBuilderSim sim, int instanceID)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.Delete;
            simEvent.InstanceID = instanceID;
            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventUpgradeComplete(this RTSBuilderSim sim, int instanceID)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.BuildingUpgradeComplete;
            simEvent.InstanceID = instanceID;
            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventMove(this RTSBuilderSim sim, int instanceID, ProtoId protoId)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.Move;
            simEvent.InstanceID = instanceID;
            simEvent.ProtoId = protoId;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// The task is stored in Value1 as its int value, so a listener casts Value1 back to
        /// RTSBuildingTask; the completed helper below uses the same layout under its own type.
        /// </summary>
        public static void SimEventBuildingTaskStarted(this RTSBuilderSim sim, int buildingInstanceID, RTSBuildingTask task)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.BuildingTaskStarted,
                InstanceID = buildingInstanceID,
                Value1 = (int)task,
            });
        }

        public static void SimEventBuildingTaskCompleted(this RTSBuilderSim sim, int buildingInstanceID, RTSBuildingTask task)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.BuildingTaskCompleted,
                InstanceID = buildingInstanceID,
                Value1 = (int)task,
            });
        }
        /// <summary>
        /// Builds an RTSRankUpSimEvent, which inherits ProtoId and Value1 from RTSBuilderSimEvent.
        /// ProtoId holds the new rank's id and Value1 the previous rank's level: moving from level
        /// 4 to level 5 stores 4 in Value1 and the level-5 rank's id in ProtoId. Both ranks are
        /// dereferenced only after the listener check, so with no listener a null rank is never
        /// touched.
        /// </summary>
        public static void SimEventRankUp(this RTSBuilderSim sim,
            ProtoPlayerRank prevRank,
            ProtoPlayerRank newRank,
            List<RandomItemResult> rewards,
            List<RandomItemResult> newRewards,
            List<RandomItemResult> hqrewards,
            List<RandomItemResult> hqnewRewards)
        {
            if (!sim.HasUxEventListener)
                return;
            var simEvent = new RTSRankUpSimEvent()
            {
                Type = (int)BuilderEvents.RankUp,
                ProtoId = newRank.Id,
                Value1 = prevRank.Level,
                Rewards = rewards,
                NewRewards = newRewards,
                HQRewards = hqrewards,
                HQNewRewards = hqnewRewards
            };

            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// RTSGodUnlockSimEvent derives from RTSBuilderSimEvent, so its Value and ProtoId fields
        /// exist but stay at their defaults; only God is set.
        /// </summary>
        public static void SimEventGodUnlock(this RTSBuilderSim sim, ProtoGod god)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSGodUnlockSimEvent()
            {
                Type = (int)BuilderEvents.GodUnlock,
                God = god
            });
        }
        

        //killed resources are distinct because they are not in the resourceMap and should not be used in resork
        public static void SimEventResourcesCollected(this RTSBuilderSim sim, int instanceID, ProtoId protoId, 
            int amountCollected, int bonusResources, int ambientHandle = (int)-1)
        {
            if (!sim.HasUxEventListener)
                return;

            // Value1 holds the amount, Value2 the bonus and Value3 the ambient handle, which is -1
            // when omitted. For example, 50 collected with a bonus of 10 and no ambient gives
            // Value1 50, Value2 10 and Value3 -1.
            var simEvent = new RTSBuilderSimEvent();
            simEvent.Type = (int)BuilderEvents.ResourcesCollected;
            simEvent.InstanceID = instanceID;
            simEvent.ProtoId = protoId;
            simEvent.Value1 = amountCollected;
            simEvent.Value2 = bonusResources;
            simEvent.Value3 = ambientHandle;

            sim.RaiseSimEvent(simEvent); 
        }

        public static void SimEventCardUpgraded(this RTSBuilderSim sim, ProtoId cardID)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.CardUpgraded, ProtoId = cardID
            });
        }

        /// <summary>
        /// Both card references are passed through as given, so the listener receives the
        /// pre-fusion and post-fusion card in one event.
        /// </summary>
        public static void SimEventCardFusion(this RTSBuilderSim sim, RuntimeCardReference before,  RuntimeCardReference after)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSCardFusionSimEvent()
            {
                Type = (int)BuilderEvents.CardFusionEvent, Before = before, After = after
            });
        }

        public static void SimEventBuildingRotated(this RTSBuilderSim sim, int instanceID)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.BuildingRotated, InstanceID = instanceID
            });
        }
        #endregion

        #region QuestEvents

        /// <summary>
        /// Not an extension method. The sim passed in must be an RTSBuilderSim, because it is cast
        /// to that type after raising; any other RTSSimulation makes the cast throw
        /// InvalidCastException after the event has already been raised.
        /// </summary>
        public static void SimEventQuestUpdate(RTSSimulation sim, ProtoId protoID,  string counterName)
        {
            if (!sim.HasUxEventListener)
                return;

            RTSQuestUpdateSimEvent questEvent = 
                new RTSQuestUpdateSimEvent()
                {
                    Type = (int)BuilderEvents.QuestUpdate,
                    ProtoId = protoID,
                    QuestCounterName = counterName
                };

            // The same event object is both raised and added to UncaughtQuestEvents, so a listener
            // that changes it also changes the stored entry.
            sim.RaiseSimEvent(questEvent);

            //SimEventQuestUpdates get removed by the UX, regardless if anybody used them or not, so we must add them back here to make sure they are 
            //caught.
            ((RTSBuilderSim)sim).UncaughtQuestEvents.Add(questEvent);
        }

        /// <summary>
        /// mBoolValue carries newQuestActivated, and ProtoId carries the quest.
        /// </summary>
        public static void SimEventQuestMessage(RTSSimulation sim, bool newQuestActivated, ProtoId protoId)
        {
            if (!sim.HasUxEventListener)
                return;

            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.QuestMessage,
                ProtoId = protoId,
                mBoolValue = newQuestActivated
            });
        }

        #endregion

        #region FTUEEvents
        public static void SimEventFTUEComplete(RTSSimulation sim)
        {
            if (!sim.HasUxEventListener)
                return;

            sim.RaiseSimEvent(new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.FTUEComplete,
            });
        }

        #endregion

        #region Pandora Offer Events
        /// <summary>
        /// Uses RTSGenericSimEvent with Data left null, so only the type carries meaning.
        /// </summary>
        public static void SimEventPandoraFreeOffer(RTSSimulation sim)
        {
            if (!sim.HasUxEventListener)
                return;

            sim.RaiseSimEvent(new RTSGenericSimEvent()
            {
                Type = (int)BuilderEvents.PandoraFreeOffer,
            });
        }
        #endregion

        #region TriggerAIBattle
        /// <summary>
        /// Data holds the ProtoId as object, so a listener must cast it back to ProtoId before use.
        /// </summary>
        public static void SimEventTriggerAIBattle(RTSSimulation sim, ProtoId name)
        {
            if (!sim.HasUxEventListener)
                return;

            sim.RaiseSimEvent(new RTSGenericSimEvent()
            {
                Type = (int)BuilderEvents.TriggerAIBattle,
                Data = name
            });
        }
        #endregion

        /// <summary>
        /// recordID is boxed into Data as a long; a listener must unbox it as long, because
        /// unboxing it to int or any other type throws.
        /// </summary>
        public static void AttackRecordProcessed(this RTSBuilderSim sim, long recordID)
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSGenericSimEvent()
            {
                Type = (int)BuilderEvents.AttackRecordProcessed,
                Data = recordID,
            });
        }

        /// <summary>
        /// Data holds the BattleCompletedEvent reference itself, so the listener gets the same
        /// object the caller built.
        /// </summary>
        public static void DebugForcedWin(this RTSBuilderSim sim, BattleCompletedEvent bce) 
        {
            if (!sim.HasUxEventListener)
                return;
            sim.RaiseSimEvent(new RTSGenericSimEvent()
            {
                Type = (int)BuilderEvents.DebugForcedWin,
                Data = bce,
            });
        }

        /// <summary>
        /// All three collection parameters after rewards are optional and default to null, so a
        /// listener has to check each one before use; only rewards and ChestId are required
        /// arguments.
        /// </summary>
        public static void SimEventChestClaimed(this RTSBuilderSim sim, List<RandomItemResult> rewards, ProtoId ChestId, List<RandomItemResult> firstTimeRewards = null,
            Dictionary<ProtoId, int> resourceRewards = null, Dictionary<RTSResource, FixedPointNumber> resourceBefore = null)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSDefenseChestOpenItemsGrantedSimEvent();
            simEvent.Type = (int)BuilderEvents.DefenseChestOpenItems;
            simEvent.Rewards = rewards;
            simEvent.FirstTimeRewards = firstTimeRewards;
            simEvent.ResourceRewards = resourceRewards;
            simEvent.ProtoChestId = ChestId;
            simEvent.ResourcesBefore = resourceBefore;
            sim.RaiseSimEvent(simEvent);
        }

        /// <summary>
        /// Text and the two flags pass through unchanged; showButton and isQuestClaim default to
        /// false.
        /// </summary>
        public static void SimEventRewardsEarned(this RTSBuilderSim sim, List<RandomItemResult> rewards, string text, bool showButton = false, bool isQuestClaim = false)
        {
            if (!sim.HasUxEventListener)
                return;

            var simEvent = new RTSRewardsEarnedSimEvent()
            {
                Type = (int)BuilderEvents.RewardsEarned,
                Rewards = rewards,
                Text = text,
                ShowButton = showButton,
                IsQuestClaim = isQuestClaim
            };

            sim.RaiseSimEvent(simEvent);
        }

        public static void SimEventDebugCompleteFTUE(RTSSimulation sim)
        {
            if (!sim.HasUxEventListener)
                return;
            var simEvent = new RTSBuilderSimEvent()
            {
                Type = (int)BuilderEvents.DebugCompleteFTUE
            };

            sim.RaiseSimEvent(simEvent);
        }
    }

    #region EventArgs

    /// <summary>
    /// Base for every builder UX event. Type holds a BuilderEvents value as an int and UxEventType
    /// casts it back, so an int outside the enum comes back as an unnamed enum value instead of
    /// failing.
    /// </summary>
    public abstract class RTSBuilderSimUxEvent : RTSSimEvent
    {
        /// <summary>
        /// -1 marks no instance; helpers that do not concern one specific object leave it unset.
        /// </summary>
        public int InstanceID = -1;

        public RTSBuilderEvents.BuilderEvents UxEventType { get { return (RTSBuilderEvents.BuilderEvents)Type; } }
    }

    public class RTSBuilderSimEvent : RTSBuilderSimUxEvent
    {
        public string mDebugMessage;
        public FVector2 mLocation;
        
        /// <summary>
        /// Their meaning depends on Type: for ResourcesCollected they are amount, bonus and ambient
        /// handle, for the building task types Value1 is the task, and for AmbientExpired Value1 is
        /// the handle.
        /// </summary>
        public int Value1, Value2, Value3;
        public bool mBoolValue;
        
        public ProtoId ProtoId = ProtoId.Null;
    }    

    public sealed class RTSCardFusionSimEvent : RTSBuilderSimUxEvent
    {
        public RuntimeCardReference Before;
        public RuntimeCardReference After;
    }

    public sealed class RTSFoundationSwapSimEvent : RTSBuilderSimUxEvent
    {
        public int BuildingA;
        public int BuildingB;
    }

    public sealed class RTSQuestUpdateSimEvent : RTSBuilderSimUxEvent
    {
        public string QuestCounterName;
        public ProtoId ProtoId = ProtoId.Null;
    }
    /// <summary>
    /// ambientHandle defaults to -1 here as well as in SimEventItemGranted, so an event built
    /// elsewhere without setting it still holds -1.
    /// </summary>
    public sealed class RTSCraftSimEvent : RTSBuilderSimUxEvent
    {
        public RandomItemResult ProtoRandomItem1;
        
        public FVector2 location;
        public ProtoId ProtoId = ProtoId.Null;
        public int ambientHandle = (int)-1;
    }

    public sealed class RTSPandorasBoxItemsGrantedSimEvent : RTSBuilderSimUxEvent
    {
        public List<RandomItemResult> Rewards;
        public List<RandomItemResult> FirstTimeRewards;
        public ProtoId ProtoChestId;
        public Dictionary<RTSResource, FixedPointNumber> ResourcesBefore;
    }

    public sealed class RTSDefenseChestOpenItemsGrantedSimEvent : RTSBuilderSimUxEvent
    {
        public List<RandomItemResult> Rewards;
        public List<RandomItemResult> FirstTimeRewards;
        public Dictionary<ProtoId, int> ResourceRewards;
        public ProtoId ProtoChestId;
        public Dictionary<RTSResource, FixedPointNumber> ResourcesBefore;
    }

    public sealed class RTSRewardsEarnedSimEvent : RTSBuilderSimUxEvent
    {
        public List<RandomItemResult> Rewards;
        public string Text;
        public bool ShowButton;
        public bool IsQuestClaim;
    }

    /// <summary>
    /// Data is untyped, and its runtime type depends on Type: long for AttackRecordProcessed,
    /// ProtoId for TriggerAIBattle, BattleCompletedEvent for DebugForcedWin, and null for
    /// PandoraFreeOffer.
    /// </summary>
    public sealed class RTSGenericSimEvent : RTSBuilderSimUxEvent
    {
        public object Data;

    }

    /// <summary>
    /// Derives from RTSBuilderSimEvent rather than the base UX event, so it also has ProtoId and
    /// Value1, which SimEventRankUp uses for the new rank and the previous level.
    /// </summary>
    public sealed class RTSRankUpSimEvent : RTSBuilderSimEvent
    {
        public List<RandomItemResult> Rewards;
        public List<RandomItemResult> NewRewards;

        public List<RandomItemResult> HQRewards;
        public List<RandomItemResult> HQNewRewards;
    }

    public sealed class RTSGodUnlockSimEvent : RTSBuilderSimEvent
    {
        public ProtoGod God;
    }


    /// <summary>
    /// Carries a generated battle plus the Scouting and Sandbox flags; as a builder UX event it
    /// also has InstanceID and a Type to set.
    /// </summary>
    public sealed class BattleGeneratedEvent : RTSBuilderSimUxEvent
    {
        public GeneratedBattle Battle;
        public bool Scouting;
        public bool Sandbox;
    }  
    #endregion
}
