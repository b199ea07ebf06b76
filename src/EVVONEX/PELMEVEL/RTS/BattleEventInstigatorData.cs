using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Who caused a battle event: the unit (by instance id), the ability it used and the index of
    /// that ability on the unit. Null (no unit, no ability) until one of the Set methods runs.
    /// </summary>
    public struct BattleEventInstigatorData
    {
        public int UnitId;
        public int AbilityIndex;
        public RTSAbility Ability;

        public static BattleEventInstigatorData Null
        {
            get
            {
                BattleEventInstigatorData data = new BattleEventInstigatorData();
                data.UnitId = -1;
                data.AbilityIndex = -1;
                data.Ability = null;
                return data;
            }
        }

        public bool HasUnitId
        {
            get { return UnitId != -1; }
        }

        public bool IsNull
        {
            get { return UnitId == -1 && Ability == null; }
        }

        /// <summary>
        /// The look of the instigating ability, or null when there is none.
        /// </summary>
        public ProtoAbilityUx ProtoAbilityUx
        {
            get
            {
                if (Ability == null || Ability.Proto == null)
                {
                    return null;
                }

                return Ability.Proto.UxId.Proto as ProtoAbilityUx;
            }
        }

        /// <summary>
        /// A unit's attack with the ability at abilityIndex of its list (none when negative).
        /// </summary>
        public void Set(RTSBattleObject unit, int abilityIndex)
        {
            UnitId = unit != null ? unit.InstanceID : -1;
            AbilityIndex = abilityIndex;
            Ability = null;
            if (unit != null && abilityIndex >= 0 && abilityIndex < unit.Abilities.Count)
            {
                Ability = unit.Abilities[abilityIndex];
            }
        }

        /// <summary>
        /// The unit by id and, when given, the ability of the effect; without an effect the
        /// ability is the one the unit last attacked with.
        /// </summary>
        public void SetFromUnitAndEffect(RTSBattleSim sim, int unitId, RTSBaseEffect effect = null)
        {
            UnitId = unitId;
            AbilityIndex = -1;
            Ability = null;
            if (effect != null)
            {
                Ability = effect.ParentAbility;
            }
            else if (sim != null && unitId != -1)
            {
                RTSBattleObject unit = sim.InstanceTable.GetUnitByInstanceID(unitId);
                if (unit != null && unit.CurrentAbilityUsage.AbilityIndex >= 0 && unit.CurrentAbilityUsage.AbilityIndex < unit.Abilities.Count)
                {
                    AbilityIndex = unit.CurrentAbilityUsage.AbilityIndex;
                    Ability = unit.Abilities[AbilityIndex];
                }
            }

            if (Ability != null && AbilityIndex == -1 && unitId != -1 && sim != null)
            {
                RTSBattleObject owner = sim.InstanceTable.GetUnitByInstanceID(unitId);
                if (owner != null)
                {
                    AbilityIndex = owner.Abilities.IndexOf(Ability);
                }
            }
        }

        /// <summary>
        /// An ability cast with the given args: the caster is the args' source.
        /// </summary>
        public void SetFromAbility(RTSBattleSim sim, RTSAbility ability, RTSEffectArgs args)
        {
            UnitId = args != null ? args.SourceId : -1;
            if (UnitId == -1 && ability != null)
            {
                UnitId = ability.OwnerUnitId;
            }

            Ability = ability;
            AbilityIndex = -1;
            RTSBattleObject owner = ability != null ? ability.GetOwnerUnit(sim) : null;
            if (owner != null)
            {
                AbilityIndex = owner.Abilities.IndexOf(ability);
            }
        }

        /// <summary>
        /// The effect's parent ability and that ability's owner.
        /// </summary>
        public void SetFromRuntimeEffect(RTSBattleSim sim, RTSBaseEffect effect)
        {
            if (effect == null || effect.ParentAbility == null)
            {
                this = Null;
                return;
            }

            SetFromUnitAndEffect(sim, effect.ParentAbility.OwnerUnitId, effect);
        }
    }
}
