/*
 * Holds one concrete reward: the prototype, the type, a quantity, an identifier string and, for
 * cards, the star and fusability. ProtoRandomItem.Roll creates these through the full constructor,
 * and a second constructor maps a ProtoShopItem into the same shape. Save writes a version tag
 * followed by the fields. Load branches on that tag so that data from earlier layouts still loads.
 * The Base64 helpers round-trip a single result as text through the sim serialization registry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{

    //------------------------------------------------------------------------------
    public sealed class RandomItemResult : EVVONEX.Core.Serialization.IRegisteredSerializable
    {
        // NOTE: Don't forget to handle the loading code if you are changing things in this class!
        // Loading code is split up in multiple parts to make version upgrades (and compat) easier.
        private const ushort cVersion = 5;

        public ProtoId      ProtoId         =   ProtoId.Null;
        public string       Value           =   string.Empty;

        public int          Star            =   1;      // only meaningful for cards
        public bool         Unfusable       =   false;  // only meaningful for cards

        /// <summary>
        /// Left at None, the enum's zero value, when the shop constructor meets a shop type it does
        /// not map.
        /// </summary>
        public ProtoRandomItem.ItemType      Type;

        // Quantity not applicable for ALL reward types, but it's convenient to keep it so that
        // the reward manager can process all kinds of rewards the same way.
        public int          ItemQty;

        public RandomItemResult()
        { }

        public RandomItemResult(ProtoId protoId, ProtoRandomItem.ItemType type, int amount, string value, int star, bool unfusable)
        {
            // The assert reports a table result that has no proto, but the object is still built
            // from the given values.
            if (type == ProtoRandomItem.ItemType.table && protoId.IsNull)
            {
                BFDebug.Assert($"Creating RandomItemResult with type=table but proto=null: amount={ amount } value={ value }");
            }

            ProtoId     =   protoId;
            Type        =   type;
            ItemQty     =   amount;
            Value       =   value;
            if (string.IsNullOrEmpty(Value)) { Value = string.Empty; } // normalize out nulls
            Star        =   star;
            Unfusable   =   unfusable;
        }

        public RandomItemResult(ProtoShopItem item)
        {
            ProtoId = item.ProtoId;
            // Only the card case copies Value1 and Boolean1 into Star and Unfusable. Every other
            // mapped type keeps Star 1 and Unfusable false.
            switch (item.Type)
            {
                case ProtoShopItem.ProtoShopItemType.card:
                    Type        =   ProtoRandomItem.ItemType.card;
                    Star        =   item.Value1;
                    Unfusable   =   item.Boolean1;
                    break;

                case ProtoShopItem.ProtoShopItemType.chest:
                    Type        =   ProtoRandomItem.ItemType.chest;
                    break;

                case ProtoShopItem.ProtoShopItemType.randomtable:
                    Type        =   ProtoRandomItem.ItemType.table;
                    break;

                case ProtoShopItem.ProtoShopItemType.resource:
                    Type        =   ProtoRandomItem.ItemType.resource;
                    break;
            }
            ItemQty = item.Quantity;
            // Here Value takes the proto's name, whereas with the full constructor the caller
            // supplies it.
            Value = item.ProtoId.Name;
        }

        public ProtoUnit ProtoAsUnit => (ProtoUnit)ProtoId.Proto;
        public ProtoBuilding ProtoAsBuilding => (ProtoBuilding)ProtoId.Proto;
        public ProtoCard ProtoAsCard => (ProtoCard)ProtoId.Proto;
        public ProtoCardRarity ProtoAsCardRarity => (ProtoCardRarity)ProtoId.Proto;
        public ProtoRandomTable ProtoAsRandomTable => (ProtoRandomTable)ProtoId.Proto;
        public ProtoResource ProtoAsResource => (ProtoResource)ProtoId.Proto;
        public ProtoChest ProtoAsChest => (ProtoChest)ProtoId.Proto;

        public static string CreateDebugStringFromItems(List<RandomItemResult> rewards)
        {
            string debugVal = string.Empty;
            for (int i = 0; i < rewards.Count; i++)
            {
                RandomItemResult reward = rewards[i];

                // Writes one line per reward: the quantity, "x ", then a name. Resources use their
                // stored Value and every other type uses the proto's name. An empty list gives an
                // empty string.
                if (reward.Type == ProtoRandomItem.ItemType.resource)
                {
                    debugVal += $"{reward.ItemQty}x {reward.Value}\n";
                }
                else
                {
                    debugVal += $"{reward.ItemQty}x {reward.ProtoId.Name}\n";
                }
            }
            return debugVal;
        }

        // = SAVE AND LOAD =============================

        public void Save(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryWriter writer)
        {
            // Writes version, proto, type, quantity, value, star and unfusable, in that order;
            // Load reads the same order for the current version.
            writer.Write(cVersion);
            writer.Write(ProtoId);
            writer.Write7BitEncodedInt32((int)Type);
            writer.Write7BitEncodedInt32( ItemQty);
            writer.WriteId(Value);

            writer.Write7BitEncodedInt32(Star);
            writer.Write(Unfusable);
        }
        public void Load(EVVONEX.Core.Serialization.SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                ProtoId         =   reader.Read<ProtoId>();
                Type            =   (ProtoRandomItem.ItemType)reader.Read7BitEncodedInt32();
                ItemQty         =   reader.Read7BitEncodedInt32();
                Value           =   reader.ReadId();
            }

            // Data tagged 2 through 4 carries three more values after Value: an int, a ProtoId and
            // another int. They are read only to move past them and then dropped. Data tagged 5,
            // as Save writes it, has none of them.
            if (version >= 2 && version <= 4)
            {
                reader.Read7BitEncodedInt32();
                reader.Read<ProtoId>();
                reader.Read7BitEncodedInt32();
            }
            // Runs for every version, so a null Value from the reader ends up as an empty string.
            if (string.IsNullOrEmpty(Value))
            {
                Value = string.Empty;
            }
            // When loading into a newly constructed result, data tagged below 3 leaves Star at its
            // initial 1, and data tagged below 4 leaves Unfusable false.
            if( version >= 3 )
            {
                Star = reader.Read7BitEncodedInt32();
            }
            if(version >= 4)
            {
                Unfusable = reader.ReadBoolean();
            }
        }

        public string SerializeToBase64()
        {
            // The registry writes this object through the lambda and returns the bytes as Base64
            // text; SerializeFromBase64 is the matching reader.
            string base64 = SimSerializationTypeRegistry.Instance.SerializeAndBase64Encode((reg, writer) => reg.Write(writer, this));
            return base64;
        }

        public static RandomItemResult SerializeFromBase64(string base64)
        {
            // Decodes the text and reads one RandomItemResult back through the same registry.
            RandomItemResult val = SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize(
                base64,
                (reg, reader) => reg.Read<RandomItemResult>(reader)
                );
            return val;
        }
    }
}
