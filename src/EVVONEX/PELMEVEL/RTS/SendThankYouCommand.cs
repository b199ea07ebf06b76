/*
 * Rewards the player for a friend card used in battle and closes out that friend's pending share.
 * BuilderRequirementsMet checks several things: the army still holds a shared friend, that
 * friend's BFID has a usage entry and matches FriendBFID, and the friend card was used.
 * BuilderExecute then rolls one reward table, builds the Thanks record and clears the army's
 * shared-friend state. It also fires the "playerThank" quest event. Save and Load write and read a
 * version, the BFID and the Thanked flag.
 */
using System.Collections.Generic;
using System;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class SendThankYouCommand : BuilderUserCommand
	{
        /// <summary>
        /// The BFID of the friend being thanked; -1 means no friend and is rejected by the
        /// requirement check.
        /// </summary>
        public long FriendBFID = 0;
        /// <summary>
        /// Picks the reward table: true rolls the shared card's thank table, false rolls the global
        /// base share table.
        /// </summary>
        public bool Thanked = false;

        /// <summary>
        /// The thanks the command made when it ran ("bfid", "payload", "recommended"), for the server to deliver.
        /// </summary>
        public Dictionary<string, System.Object> Thanks { get; private set; }

        const ushort cVersion = 2;

        public SendThankYouCommand()
        {
        }

        public SendThankYouCommand(long friendBFID, bool thanked)
        {
            FriendBFID = friendBFID;
            Thanked = thanked;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool retVal = true;
            // Each check adds its message and returns at once, so only the first failure is
            // reported.
            if(builderSim.Army.SharedFriendData == null)
            {
                errors.ConditionallyAdd<string>("No friend data set", true);
                return false;
            }

			// SetFriendCardCommand creates this entry when the friend's card is selected, so it
			// must have run first.
			if (!builderSim.SharedCardUsageList.ContainsKey(FriendBFID))
			{
				errors.ConditionallyAdd<string>("Nothing to thank friend for.", true);
				return false;
			}

			if (FriendBFID == -1)
            {
                errors.ConditionallyAdd<string>("No Friend to reward for shared card", true);
                return false;
            }

            if(builderSim.Army.SharedFriendData.BFID != FriendBFID)
            {
                errors.ConditionallyAdd<string>("Trying to send share rewards to wrong friend.", true);
                return false;
            }

            if(builderSim.FriendCardUsed == false)
            {
                errors.ConditionallyAdd<string>("Friend Card wasn't used, can't thank", true);
                return false;
            }

			return retVal;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            Dictionary<string, System.Object> args = Thanks = new Dictionary<string, System.Object>()
			{
				{ "bfid", FriendBFID },
			};

            if (builderSim.SharedCardUsageList.ContainsKey(FriendBFID))
            {
                // Clearing Ready makes the next pick of this friend's card pay the reuse fee, and
                // lets the 24-hour pruning in SetFriendCardCommand remove the entry.
                builderSim.SharedCardUsageList[FriendBFID].Ready = false;
            }

            Dictionary<string, System.Object> payload = new Dictionary<string, System.Object>();
            if(Thanked)
            {
                // The payload holds exactly one key, "thank" or "base", holding the serialized
                // rolled rewards.
                payload.Add("thank", builderSim.RollTableAndSerializeRewardList(builderSim.Army.SharedFriendData.SharedCard.ShareThankRewardId.Proto as ProtoRandomTable));
            }
            else
            {
                payload.Add("base", builderSim.RollTableAndSerializeRewardList(RTSData.ProtoGlobals.BaseShareRewardId.Proto as ProtoRandomTable));
            }

			// This must come after the roll, which still reads SharedFriendData.SharedCard.
			builderSim.Army.SharedFriendData = null;
            builderSim.FriendCardUsed = false;

            bool isRecommended = false;
            for(int i = 0; i < builderSim.RecommendedFriendCards.Count; i++)
            {
                if(builderSim.RecommendedFriendCards[i].BFID == FriendBFID)
                {
                    isRecommended = true;
                    break;
                }
            }

            args.Add("payload", payload);
            args.Add("recommended", isRecommended);

            builderSim.QuestManager.OnEventFired(new EventDescription("playerThank", string.Empty, string.Empty, "1"));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            writer.Write7BitEncodedInt64(FriendBFID);
            writer.Write(Thanked);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion);
            FriendBFID = reader.Read7BitEncodedInt64();

            // Version 1 streams carry no flag, so Thanked keeps its current value, false on a
            // newly constructed command.
            if(version >= 2)
            {
                Thanked = reader.ReadBoolean();
            }
        }
	}
}
