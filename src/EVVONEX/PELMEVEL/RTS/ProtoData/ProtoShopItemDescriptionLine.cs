/*
 * Holds one line of a shop item description: its kind, localized text and three strings. Load
 * reads them from a binary stream in a fixed order.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoShopItemDescriptionLine : IStreamSerializable
    {
        /// <summary>
        /// Load casts a stored unsigned integer to this enum, so the order of the members fixes
        /// their stored values.
        /// </summary>
        public enum ShopItemLineDescriptionType
        {
            text,
            proto_group,
            link,
            content,        // Icon and link.
        }

        public ShopItemLineDescriptionType Type;
        public Core.Localization.LocalizedString Text = Core.Localization.LocalizedString.Uninitialized;
        public string ProtoGroup = string.Empty;
        public string Icon = string.Empty;
        public string Link = string.Empty;
        
        public void Save(System.IO.BinaryWriter writer)
        {
            // Writes nothing; it only raises an assertion, so this type can be read but not
            // written by this method.
            BFDebug.Assert("ProtoShopItemDescriptionLine can not be serialized on device");
        }

        public void Load(System.IO.BinaryReader reader)
        {
            // The read order (type, text, group, icon, link) is the line's layout in the stream.
            Type = (ShopItemLineDescriptionType)reader.Read7BitEncodedUInt32();
            Text.Load(reader);
            ProtoGroup = reader.ReadString();
            Icon = reader.ReadString();
            Link = reader.ReadString();
        }
    }    
}
