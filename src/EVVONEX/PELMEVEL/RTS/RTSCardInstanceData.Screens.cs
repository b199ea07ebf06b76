using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// What the card screens read from an owned card, at its star level.
    /// </summary>
    public sealed partial class RTSCardInstanceData
    {
        /// <summary>
        /// The card's look (name, icon), or null when the card has none.
        /// </summary>
        public ProtoCardUX ProtoUX
        {
            get { return Proto != null ? Proto.UxId.Proto as ProtoCardUX : null; }
        }

        /// <summary>
        /// Icon of the decor the card shows at its star level.
        /// </summary>
        public string DecorIcon
        {
            get { return CardReference.DecorIcon; }
        }

        /// <summary>
        /// The building placed from this card stores gold.
        /// </summary>
        public bool IsGoldStorage
        {
            get
            {
                ProtoBuilding building = GetAssociatedProtoBuilding();
                return building != null && building.IsGoldResourceStorage;
            }
        }

        /// <summary>
        /// The building placed from this card stores wood.
        /// </summary>
        public bool IsWoodStorage
        {
            get
            {
                ProtoBuilding building = GetAssociatedProtoBuilding();
                return building != null && building.IsWoodResourceStorage;
            }
        }

        /// <summary>
        /// Gold the card's rarity pays for a copy (zero for a card that can't be sold).
        /// </summary>
        public FixedPointNumber SellValue
        {
            get
            {
                ProtoCardRarity rarity = Proto != null && Proto.CanSell && Proto.Rarity.IsNotNull ? Proto.Rarity.Proto as ProtoCardRarity : null;
                return rarity != null ? rarity.SellValue : FixedPointNumber.Zero;
            }
        }

        public ProtoUnit GetAssociatedProtoUnit()
        {
            return CardReference.ProtoUnit;
        }

        public ProtoAbility GetAssociatedProtoAbility()
        {
            return CardReference.ProtoAbility;
        }

        /// <summary>
        /// Mana the card costs under the god at its star level, from its building, spell or unit;
        /// -1 when the god has no cost for it.
        /// </summary>
        public int GetManaCost(ProtoGod god)
        {
            ProtoBase associated = GetAssociatedProto();
            Dictionary<ProtoId, int> costs = null;
            if (associated is ProtoBuilding)
            {
                costs = ((ProtoBuilding)associated).GodManaCost;
            }
            else if (associated is ProtoSpell)
            {
                costs = ((ProtoSpell)associated).GodManaCost;
            }
            else if (associated is ProtoUnit)
            {
                costs = ((ProtoUnit)associated).GodManaCost;
            }

            int cost;
            return god != null && costs != null && costs.TryGetValue(god.Id, out cost) ? cost : -1;
        }
    }
}
