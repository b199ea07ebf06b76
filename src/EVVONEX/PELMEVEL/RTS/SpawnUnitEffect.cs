/*
 * Resolves which card to spawn, picks the team, then creates one unit group and places up to the
 * effect's count of units on landing cells found around the effect's centre. Execute reports
 * success only if at least one unit was summoned.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Spawns units of another card (a garrison, a summoner's minions) next to the effect's
    /// centre, for the team of the ability's owner, as a group of the spawn effect.
    /// </summary>
    public sealed class SpawnUnitEffect : RTSBaseEffect
    {
        private readonly ProtoAbilitySpawnUnitEffect mProtoSpawn;

        public SpawnUnitEffect(RTSAbility parentAbility, ProtoAbilitySpawnUnitEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoSpawn = protoEffect;
            // Socket-derived spawns, and abilities with no card, leave this Null so that Execute
            // resolves the card each time it runs.
            SpawnedUnitCard = protoEffect.SpawnedUnitIsDerivedFromSocketedCard || parentAbility.CardReference.IsNull
                ? RuntimeCardReference.Null
                : protoEffect.GetSpawnedUnitCard(parentAbility, parentAbility.CardReference);
        }

        /// <summary>
        /// The card of the units spawned (Null until known for socket-derived spawns).
        /// </summary>
        public RuntimeCardReference SpawnedUnitCard { get; private set; }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RuntimeCardReference card = SpawnedUnitCard;
            if (card.IsNull)
            {
                // The card resolved here is not stored back into SpawnedUnitCard, so it is looked
                // up again on every execution.
                card = mProtoSpawn.GetSpawnedUnitCard(ParentAbility, ParentAbility.CardReference);
                if (card.IsNull)
                {
                    return false;
                }
            }

            RTSBattleObject owner = ParentAbility.GetOwnerUnit(sim);
            // If the owner unit is gone, the ability's user team is used instead.
            Team team = owner != null ? owner.Team : ParentAbility.UserTeam;
            FVector2 centre = GetCenterOfEffect(sim, args);
            // A count of zero or less still spawns one unit, while a count of 3 makes three
            // landing attempts.
            int count = mProtoSpawn.Count > 0 ? mProtoSpawn.Count : 1;

            RTSUnitGroup group = new RTSUnitGroup(sim);
            group.Team = team;
            group.IsFromSpawnUnitEffect = true;
            group.CastAbilityId = ParentAbility.Proto.Id;
            group.SetRuntimeCardData(card);
            bool spawned = false;
            for (int n = 0; n < count; n++)
            {
                Vec2i16 cell;
                // The loop index n goes to each lookup, and the first failed lookup ends the loop,
                // so fewer units than the count may appear.
                if (!sim.FindLandingCell(centre.ToVec2i16(), card.ProtoUnit, n, out cell))
                {
                    break;
                }

                RTSBattleObject unit = group.NewUnit();
                unit.Position = cell.ToFVector2();
                sim.SummonUnit(unit);
                spawned = true;
            }

            return spawned;
        }
    }
}
