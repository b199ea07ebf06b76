/*
 * Switches the active temple to the god whose temple card matches TempleProtoId. GetCosts prices
 * the switch from a property bag and caches the result, and every property setter clears that
 * cache, so a changed target or payment choice is repriced. BuilderRequirementsMet rejects
 * switching to the temple already active and switching during the cooldown. Once the FTUE is
 * complete, it also rejects a god whose required quest is unfinished. BuilderExecute finds the god
 * and calls SwitchTemple on the sim, and Save and Load carry UseGems and both ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class SwitchTempleCommand : BuilderUserCommand
    {

        #region Data

        private ProtoId mTempleInstanceId = ProtoId.Null;
        private ProtoId mTempleProtoId = ProtoId.Null;
        private bool mUseGems = false;
        /// <summary>
        /// Cached cost array; null means GetCosts rebuilds it on its next call.
        /// </summary>
        private BuilderResourceCost[] mCosts;

        #endregion

        #region Error Strings

        public const string cTempleAlreadySet = "This temple is already the active temple";
        public const string cBuilderSimNotSet = "Builder Sim Not Set";
        public const string cGodTooWrathful = "God is too wrathful";
        public const string cTempleCurrentlySwitching = "Temple on cooldown from switching";
        public const string cGodCardNotOwned = "Complete this God's quests in order to unlock the God.";
        public const string cGodCardDoesntExist = "This God has not been released yet";
        public const string cQuestNotCompleted = "To unlock this god, you must first complete their <color=#e46824>Quest Line.</color>";
        public const string cTempleAlreadySetKey = "this_temple_is_already_the_active_temple";
        public const string cTempleCurrentlySwitchingKey = "temple_on_cooldown_from_switching";
        public const string cQuestNotCompletedKey = "quest_not_complete_for_god";
        public const string cBuildingLevelNotHighEnoughKey = "building_level_not_high_enough";

        #endregion

        #region Construction / Destruction

        public SwitchTempleCommand() : base() { }

        public SwitchTempleCommand(ProtoId templeInstanceId, ProtoId templeProtoId) : base ()
        {
            TempleInstanceId = templeInstanceId;
            TempleProtoId = templeProtoId;
            UseGems = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Temple instance id of the temple we are switching to.
        /// </summary>
        public ProtoId TempleInstanceId
        {
            get
            {
                return mTempleInstanceId;
            }
            set
            {
                mTempleInstanceId = value;
                mCosts = null;
            }
        }

        /// <summary>
        /// Flag indicating that we are trying to use gems to switch temple.
        /// </summary>
        public bool UseGems
        {
            get
            {
                return mUseGems;
            }
            set
            {
                mUseGems = value;
                mCosts = null;
            }
        }

        /// <summary>
        /// Temple proto that we are switching to.  
        /// </summary>
        public ProtoId TempleProtoId
        {
            get
            {
                return mTempleProtoId;
            }
            set
            {
                mTempleProtoId = value;
                mCosts = null;
            }
        }

        #endregion

        #region Override methods

        #region [Addition] Support for Buy Temple FAVOR

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            if (mCosts == null)
            {
                var costs = new List<BuilderResourceCost>();

                // Reads the favor_temple_switch_cost bag: its switch_resource entry names the
                // currency, and the amount is the integer stored under that currency's name, or
                // 999999 when that key is absent.
                var templeSwitchCost = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("favor_temple_switch_cost", false);
                var currencyType = ((ProtoResource)templeSwitchCost.GetProtoId("switch_resource").Proto).ResourceType;
                var data = new Dictionary<string, object>
                {
                    { "category", RTSBuilderSim.transactionType.Other }
                };
                // UseGems is passed into the single cost entry, which is tagged with the Other
                // transaction category.
                costs.Add(new BuilderResourceCost(
                    currencyType,
                    templeSwitchCost.GetInt(currencyType.ToString(), 999999).ToFixedPointNumber(),
                    UseGems,
                    data
                ));

                mCosts = costs.ToArray();

            }
            return mCosts;
        }

        #endregion

        /// <summary>
        /// Perform any additional conditions that must be met for this command to be queued.
        /// </summary>
        /// <param name="builderSim">Builder sim to use to evaluate this.</param>
        /// <param name="errors">Optional list of errors that will be appended to if things arent ok.</param>
        /// <returns>True if conditions are met, false if they are not.</returns>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool ret = true;

            // The already-active test runs only when an instance id is set; a command with only a
            // proto id skips it and goes on to the other checks.
            if ((TempleInstanceId.IsNotNull) && (builderSim.GetCurrentGod().TempleCardId == TempleProtoId))
            {
                errors.ConditionallyAdd(cTempleAlreadySet);
                requirementErrors.ConditionallyAdd(RTSData.LocString(cTempleAlreadySetKey));
                ret = false;
            }
            else
            {
                bool debugAllowEverything = builderSim.GetDebugPlayerFlag(RTSBuilderSim.DebugFlags.IgnoreBuildingRequirements);

                // A NextAllowedTempleSwitch later than Now fails; AccelerateTempleSwitchCommand
                // clears it by setting it to DateTime.MinValue.
                if (builderSim.NextAllowedTempleSwitch > builderSim.Now)
                {
                    errors.ConditionallyAdd(cTempleCurrentlySwitching);
                    requirementErrors.ConditionallyAdd(RTSData.LocString(cTempleCurrentlySwitchingKey));
                    ret = false;
                }

                RTSCardInstanceData card;
                // Uses the owned card instance if there is one; otherwise it builds a fresh
                // instance from the proto id, so its CardId can still be matched against the gods.
                if ((TempleInstanceId.IsNotNull) && (builderSim.CardManager.CardInventory.ContainsKey(TempleInstanceId)))
                {
                    card = builderSim.CardManager.CardInventory[TempleInstanceId];
                }
                else
                {
                    card = new RTSCardInstanceData(TempleProtoId);
                }
                ProtoGod god = null;             
                
                // There is no break here, so when several gods share one temple card, the last
                // match wins. If none match, god stays null and the quest check below is skipped.
                foreach (ProtoGod protoGodEntry in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
                {
                    if (card.CardId.Equals(protoGodEntry.TempleCardId))
                    {
                        god = protoGodEntry;
                    }
                }

                // The quest gate applies only after the FTUE and outside debug mode. It blocks
                // only a god that has a required quest, has not completed it, and is not the god
                // chosen during the FTUE.
                if (builderSim.QuestManager.IsFTUEComplete && !debugAllowEverything && god != null && god.RequiredQuest.IsNotNull && !builderSim.QuestManager.IsQuestCompleted(god.RequiredQuest) && builderSim.QuestManager.ChosenFTUEGod != god.Id)
                {
                    errors.ConditionallyAdd(cQuestNotCompleted);
                    requirementErrors.ConditionallyAdd(RTSData.LocString(cQuestNotCompletedKey));
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Override for perform the command logic.
        /// </summary>
        /// <param name="builderSim">The builder sim to operate on.</param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            ProtoGod proto = null;
            // Stops at the first god whose temple card matches; if none matches, proto is left at
            // the last god enumerated, or null when there are none.
            foreach (var protoGodEntry in RTSData.LoadedData.GetProtoInstances<ProtoGod>())
            {
                proto = protoGodEntry as ProtoGod;
                if (proto.TempleCardId.Equals(mTempleProtoId))
                {
                    break;
                }
            }

            builderSim.SwitchTemple(proto);
        }

        #endregion

        #region Serialization

        const ushort cVersion = 3;

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(UseGems);
            writer.Write(TempleProtoId);
            writer.Write(TempleInstanceId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            // Version 1 data carries nothing beyond the base. Version 2 adds UseGems and version 3
            // the two ids, so older data keeps UseGems false and both ids null. Assigning through
            // the properties also clears mCosts.
            if (version >= 1)
            {
            }
            if (version >= 2)
            {
                UseGems = reader.ReadBoolean();
            }
            if (version >= 3)
            {
                TempleProtoId = reader.Read<ProtoId>(default(ProtoId));
                TempleInstanceId = reader.Read<ProtoId>(default(ProtoId));
            }
        }

        #endregion

    }
}
