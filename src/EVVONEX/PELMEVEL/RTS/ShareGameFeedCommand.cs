/*
 * A builder command recording that a game feed was shared. It carries the feed type, the player's
 * message and string arguments. It checks that the feed type resolves, and on execute drops that
 * type from the quests' suggested feeds and fires a feed share event. All three fields follow the
 * base data and version when saved, and are read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Posts a game event (a rank, an upgrade, a quest) to the player's feed with their message;
    /// a feed the quests suggested is then acknowledged, and quests count the share.
    /// </summary>
    public sealed class ShareGameFeedCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        private ProtoId mFeedTypeId = ProtoId.Null;
        private string mMessage = string.Empty;
        private Dictionary<string, string> mArgs = new Dictionary<string, string>();

        public ShareGameFeedCommand() { }

        public ShareGameFeedCommand(ProtoFeedType feedType, string message, Dictionary<string, object> args)
        {
            // A null feed type becomes a null id and a null message becomes empty text.
            mFeedTypeId = feedType != null ? feedType.Id : ProtoId.Null;
            mMessage = message ?? string.Empty;
            if (args != null)
            {
                foreach (KeyValuePair<string, object> arg in args)
                {
                    // Argument values are turned into strings with ToString, a null value becoming
                    // empty, so the arguments can be saved as string pairs.
                    mArgs[arg.Key] = arg.Value != null ? arg.Value.ToString() : string.Empty;
                }
            }
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Fails when the stored id doesn't resolve to a ProtoFeedType.
            if (!(mFeedTypeId.Proto is ProtoFeedType))
            {
                errors.ConditionallyAdd("Unknown feed type.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The feed type is dropped from the suggested feeds before the event fires, so quest
            // handlers already see it acknowledged.
            builderSim.QuestManager.mSuggestGameFeeds.Remove(mFeedTypeId);
            string value;
            // The "sval" argument, when present, becomes the event's value; when it is missing the
            // event gets an empty string.
            mArgs.TryGetValue("sval", out value);
            builderSim.QuestManager.OnEventFired(new EventDescription("feed", "share", mFeedTypeId.Name, value ?? string.Empty));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(mFeedTypeId);
            writer.Write(mMessage);
            writer.WriteDictionary(mArgs);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mFeedTypeId = reader.Read<ProtoId>();
                mMessage = reader.ReadString();
                reader.ReadDictionary(out mArgs);
            }
        }
    }
}
