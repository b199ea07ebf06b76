/*
 * Defines a spawn-unit effect: which unit to spawn, how many, an optional delay and a spawn
 * method. The unit is either a fixed ProtoId or, when SpawnedUnitIsDerivedFromSocketedCard is set,
 * the card socketed into the owning building. Save and Load use presence flags, so the unit id and
 * the delay appear in the stream only when needed. GetSpawnedUnitCard resolves the card reference
 * for the spawned unit at runtime, choosing between those two sources.
 */
using System;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilitySpawnUnitEffect : ProtoAbilityEffect
    {
        public ProtoId SpawnedUnitId = ProtoId.Null;
        public bool SpawnedUnitIsDerivedFromSocketedCard;
        /// <summary>
        /// -1 is the default and is written through the none-or-positive encoding, so negative
        /// values other than this one are not expected.
        /// </summary>
        public int Count = -1;
        public TimeSpan SpawnDelay;
        public SpawnUnitMethod SpawnMethod = SpawnUnitMethod.Spawn;
        /// <summary>
        /// Only strictly positive delays count, so a zero delay is treated as having none.
        /// </summary>
        public bool HasSpawnDelay => SpawnDelay > TimeSpan.Zero;

        public ProtoUnit SpawnedUnit =>  (ProtoUnit)(SpawnedUnitId.Proto);

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write(SpawnedUnitIsDerivedFromSocketedCard);
            // For socket-derived spawns the unit id is skipped, since the unit comes from the
            // building at runtime.
            if (!SpawnedUnitIsDerivedFromSocketedCard)
            {
                writer.Write(SpawnedUnitId);
            }
            writer.WriteNoneOrPositiveInt32(Count);
            // The flag and the optional TimeSpan must stay in step with the boolean check in Load.
            writer.Write(HasSpawnDelay);
            if (HasSpawnDelay)
            {
                writer.Write(SpawnDelay);
            }

            writer.Write7BitEncodedUInt32((uint)SpawnMethod);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            SpawnedUnitIsDerivedFromSocketedCard = reader.ReadBoolean();
            if (!SpawnedUnitIsDerivedFromSocketedCard)
            {
                SpawnedUnitId = reader.Read<ProtoId>();
            }

            Count = reader.ReadNoneOrPositiveInt32();
            // When the flag is false SpawnDelay is not assigned here, and keeps whatever value it
            // already had.
            if (reader.ReadBoolean())
            {
                SpawnDelay = reader.ReadTimeSpan();
            }

            SpawnMethod = (SpawnUnitMethod)reader.Read7BitEncodedUInt32();
        }

        public override RTSBaseEffect CreateRuntimeEffect(RTSAbility owner)
        {
            return new SpawnUnitEffect(owner, this);
        }

        /// <summary>
        /// A null summoner reference asserts and is returned unchanged. A fixed unit goes to the
        /// static overload below. Otherwise the owner of the parent ability must exist, must be a
        /// building and must hold a socketed card. If any of these checks fails, it asserts and
        /// returns a null reference.
        /// </summary>
        public RuntimeCardReference GetSpawnedUnitCard(RTSAbility parentAbility, RuntimeCardReference summonerCardRef)
        {
            if (summonerCardRef.IsNull)
            {
                BFDebug.Assert("summonerCardRef.IsNotNull");
                return summonerCardRef;
            }
            RuntimeCardReference spawnedUnitCardRef = RuntimeCardReference.Null;
            if (!SpawnedUnitIsDerivedFromSocketedCard)
            {
                return GetSpawnedUnitCard(SpawnedUnit, summonerCardRef);
            }
            RTSBattleObject ownerUnit = parentAbility.GetOwnerUnit(parentAbility.Sim);
            if (ownerUnit == null)
            {
                BFDebug.Assert("{0} parent ability {1} has no assigned owner", this, parentAbility);
                return spawnedUnitCardRef;
            }
            if (!ownerUnit.IsBuilding)
            {
                BFDebug.Assert("{0} owned by {1}, which is not a building", this, ownerUnit);
                return spawnedUnitCardRef;
            }
            spawnedUnitCardRef = ownerUnit.SocketedUnitCardReference;
            if (spawnedUnitCardRef.IsNull)
            {
                BFDebug.Assert("{0} owned by {1}, doesn't have a valid", this, ownerUnit);
                return spawnedUnitCardRef;
            }

            return spawnedUnitCardRef;
        }

        /// <summary>
        /// Builds the reference from the unit's associated proto card, chained to the summoner's
        /// card reference. A null summoner reference asserts and is returned as is.
        /// </summary>
        public static RuntimeCardReference GetSpawnedUnitCard(ProtoUnit spawnedUnit, RuntimeCardReference summonerCardRef)
        {
            if (summonerCardRef.IsNull)
            {
                BFDebug.Assert("summonerCardRef.IsNotNull");
                return summonerCardRef;
            }

            RuntimeCardReference spawnedUnitCardRef = new RuntimeCardReference(spawnedUnit.AssociatedProtoCard, summonerCardRef);
            return spawnedUnitCardRef;
        }
    }
}
