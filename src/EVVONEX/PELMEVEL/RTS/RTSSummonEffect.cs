using System.Collections.Generic;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Deploys a squad: the units of the card (each with its count, or the unit's squad size) come
    /// down around the target cell for the caster's team, as one unit group, on free cells where
    /// units may land.
    /// </summary>
    public sealed class RTSSummonEffect : RTSBaseEffect
    {
        private readonly List<KeyValuePair<RuntimeCardReference, int>> mSummonedUnits = new List<KeyValuePair<RuntimeCardReference, int>>();
        private readonly ProtoAbilitySummonEffect mProtoSummon;

        public RTSSummonEffect(RTSAbility parentAbility, ProtoAbilitySummonEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoSummon = protoEffect;
            KeyValuePair<ProtoUnit, int> values = protoEffect.SummonValues;
            if (values.Key != null && values.Value > 0)
            {
                RuntimeCardReference card = parentAbility.CardReference.IsNotNull
                    ? ProtoAbilitySpawnUnitEffect.GetSpawnedUnitCard(values.Key, parentAbility.CardReference)
                    : new RuntimeCardReference(values.Key.AssociatedProtoCard);
                mSummonedUnits.Add(new KeyValuePair<RuntimeCardReference, int>(card, values.Value));
            }
        }

        /// <summary>
        /// The cards summoned and how many of each.
        /// </summary>
        public List<KeyValuePair<RuntimeCardReference, int>> SummonedUnits
        {
            get { return mSummonedUnits; }
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            Team team = args.SourceAbilityHandle.IsNull ? ParentAbility.UserTeam : args.SourceAbilityHandle.Team;
            bool summoned = false;
            for (int i = 0; i < mSummonedUnits.Count; i++)
            {
                RuntimeCardReference card = mSummonedUnits[i].Key;
                RTSUnitGroup group = new RTSUnitGroup(sim);
                group.Team = team;
                group.CastAbilityId = ParentAbility.Proto.Id;
                group.SetRuntimeCardData(card);
                for (int n = 0; n < mSummonedUnits[i].Value; n++)
                {
                    Vec2i16 cell;
                    if (!sim.FindLandingCell(args.TargetPosition, card.ProtoUnit, n, out cell))
                    {
                        break;
                    }

                    RTSBattleObject unit = group.NewUnit();
                    unit.Position = cell.ToFVector2();
                    sim.SummonUnit(unit);
                    summoned = true;
                }
            }

            return summoned;
        }
    }
}
