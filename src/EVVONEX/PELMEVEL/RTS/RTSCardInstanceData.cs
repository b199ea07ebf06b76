using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// One owned card: its star level, the tokens gathered toward the next star, its durability,
    /// whether it is a favourite, and the buildings placed from it.
    /// </summary>
    public sealed partial class RTSCardInstanceData : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        private ProtoId mCardId = ProtoId.Null;
        private int mStars = 1;
        private List<int> mAssociatedInstanceIds = new List<int>();

        public int TokenCount;
        public int Durability;
        public bool Favorited;
        public bool ActiveNotification;

        public RTSCardInstanceData()
        {
        }

        public RTSCardInstanceData(ProtoId cardId)
        {
            mCardId = cardId;
            ProtoCard proto = Proto;
            mStars = proto != null ? Math.Max(1, proto.MinStars) : 1;
            Durability = proto != null ? proto.BaseDurability : 0;
        }

        public RTSCardInstanceData(RuntimeCardReference cardRef) : this(cardRef.Id)
        {
            mStars = cardRef.Stars;
        }

        public ProtoId CardId
        {
            get { return mCardId; }
        }

        public ProtoCard Proto
        {
            get { return mCardId.Proto as ProtoCard; }
        }

        public int Stars
        {
            get { return mStars; }
        }

        /// <summary>
        /// Instance ids of the buildings this card is placed on.
        /// </summary>
        public List<int> AssociatedInstanceIds
        {
            get { return mAssociatedInstanceIds; }
        }

        public RuntimeCardReference CardReference
        {
            get { return new RuntimeCardReference(this); }
        }

        public bool IsTemple
        {
            get { return Proto != null && Proto.IsTemple; }
        }

        public ProtoBase GetAssociatedProto()
        {
            return Proto != null ? Proto.GetProtoForLvl(mStars) : null;
        }

        public ProtoBuilding GetAssociatedProtoBuilding()
        {
            return GetAssociatedProto() as ProtoBuilding;
        }

        public ProtoEconomicBoost GetAssociatedProtoBoost()
        {
            return Proto != null ? Proto.TryGetBoostForLevel(mStars) : null;
        }

        /// <summary>
        /// The card's place along its whole upgrade chain.
        /// </summary>
        public int ProgressionStep
        {
            get { return CardReference.ProgressionStep; }
        }

        public bool IsMaxStars()
        {
            return Proto == null || mStars >= Proto.MaxStars;
        }

        /// <summary>
        /// Enough tokens for the next star, and a star left to gain.
        /// </summary>
        public bool HasTokensToUpgrade()
        {
            return !IsMaxStars() && TokenCount >= Proto.GetTokensForLevel(mStars);
        }

        /// <summary>
        /// Back to the card's full durability.
        /// </summary>
        public void RepairCard()
        {
            Durability = Proto != null ? Proto.BaseDurability : Durability;
        }

        /// <summary>
        /// Sets the star level; with a sim, the buildings placed from this card take the new level.
        /// </summary>
        public void SetStar(int stars, RTSBuilderSim sim = null)
        {
            mStars = stars;
            if (sim == null)
            {
                return;
            }

            ProtoBase associated = GetAssociatedProto();
            for (int i = 0; i < mAssociatedInstanceIds.Count; i++)
            {
                RTSBuilderObject building = sim.InstanceTable.GetBuildingByInstanceID(mAssociatedInstanceIds[i]);
                if (building == null)
                {
                    continue;
                }

                if (associated != null)
                {
                    building.ModifyProto(associated);
                }

                building.SetRuntimeCardData(CardReference);
            }
        }

        /// <summary>
        /// Raises the card one star (tokens are paid by the caller). buildingInstanceId names the
        /// building that asked for it, or -1; raiseEvent tells the client.
        /// </summary>
        public void Upgrade(RTSBuilderSim sim, int buildingInstanceId, bool raiseEvent)
        {
            if (IsMaxStars())
            {
                return;
            }

            RuntimeCardReference before = CardReference;
            SetStar(mStars + 1, sim);
            sim.UpdateResourceCaps();

            if (raiseEvent)
            {
                sim.SimEventCardUpgraded(mCardId);
                sim.SimEventCardFusion(before, CardReference);
                if (buildingInstanceId != -1)
                {
                    sim.SimEventUpgradeComplete(buildingInstanceId);
                }
            }
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write(mCardId);
            writer.Write7BitEncodedInt32(mStars);
            writer.Write7BitEncodedInt32(TokenCount);
            writer.Write7BitEncodedInt32(Durability);
            writer.Write(Favorited);
            writer.Write(ActiveNotification);
            writer.WriteList(mAssociatedInstanceIds);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mCardId = reader.Read<ProtoId>();
                mStars = reader.Read7BitEncodedInt32();
                TokenCount = reader.Read7BitEncodedInt32();
                Durability = reader.Read7BitEncodedInt32();
                Favorited = reader.ReadBoolean();
                ActiveNotification = reader.ReadBoolean();
                mAssociatedInstanceIds = reader.ReadList(mAssociatedInstanceIds);
            }
        }
    }
}
