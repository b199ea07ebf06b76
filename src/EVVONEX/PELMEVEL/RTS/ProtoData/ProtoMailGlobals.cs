using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Sender names shown for mail sent by the game rather than a player, by mail type.
    /// </summary>
    public sealed class ProtoMailGlobals
    {
        Dictionary<string, string> mUsernames = new Dictionary<string, string>();

        /// <summary>
        /// The sender name configured for this mail type, else the given user name.
        /// </summary>
        public string GetMailUsername(string mailType, string userName)
        {
            string name;
            if (mailType != null && mUsernames.TryGetValue(mailType, out name))
            {
                return name;
            }
            return userName;
        }

        public void Load(BinaryReader reader)
        {
            reader.ReadDictionary(out mUsernames);
        }
    }
}
