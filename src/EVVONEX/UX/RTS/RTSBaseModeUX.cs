using System;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The view mode the client is in (town or battle), reached as Anvil.ActiveUX: it carries the
    /// UX events the screens listen to, and the quest events they fire.
    /// </summary>
    public partial class RTSBaseModeUX
    {
        /// <summary>
        /// What changed on the client's side, for the screens that show it.
        /// </summary>
        public enum RTSUXEventType
        {
            ConnectionsUpdated,
            MailUpdated,
            ChatUpdated,
            GuildChanged,
            GuildInfoUpdated,
            GuildRosterChanged,
            GuildFeedUpdated,
            MainFeedUpdated,
            ExtraManaStart,
            ExtraManaEnd,
        }

        /// <summary>
        /// One UX event: its type and, where it is about a world object, that object's instance id.
        /// </summary>
        public class RTSUXEvent
        {
            public RTSUXEventType Type;
            public int InstanceID;

            public RTSUXEvent(RTSUXEventType type, int instanceId = -1)
            {
                Type = type;
                InstanceID = instanceId;
            }
        }

        public delegate void UXEventHandler(RTSUXEvent uxEvent);

        /// <summary>
        /// The screens' listeners; callers add and remove handlers and keep what they added.
        /// </summary>
        public UXEventHandler OnUxEvent;

        /// <summary>
        /// Where the screens fire their quest events.
        /// </summary>
        public QuestManagerUX QuestManager
        {
            get { return QuestManagerUX.Instance; }
        }

        /// <summary>
        /// Tells every listener that something of the given type changed.
        /// </summary>
        public void RaiseEvent(RTSUXEventType type)
        {
            UXEventHandler handler = OnUxEvent;
            if (handler != null)
            {
                handler(new RTSUXEvent(type));
            }
        }
    }
}
