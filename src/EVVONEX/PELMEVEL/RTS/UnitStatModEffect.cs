/*
 * Adds a stat modifier to each living unit gathered by the area query and the args' target,
 * rolling the proto's chance for each unit. A successful add returns a token. That token ties
 * together the start UX event, the lifetime handle and, when Duration is positive, a delayed
 * RemoveModifier callback that takes the same modifier off again. Health is clamped to its maximum
 * after a hitpoint modifier is added and after any modifier is removed. Health can also be filled
 * up when the proto asks for it.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Changes a stat of the targets (each with the effect's chance, from the sim's random
    /// stream) for Duration, or for good when it has none; it can also refill their health.
    /// </summary>
    public sealed class UnitStatModEffect : RTSBaseEffectWithQuery
    {
        private readonly ProtoAbilityStatModEffect mProtoStatMod;
        public FixedPointNumber Amount;
        public TimeSpan Duration;

        public UnitStatModEffect(RTSAbility parentAbility, ProtoAbilityStatModEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            mProtoStatMod = protoEffect;
        }

        public override void CacheCalculatedValues()
        {
            base.CacheCalculatedValues();
            Radius = CalculateFinalValue(ProtoAbilityEffectParameter.Radius, Proto.Radius);
            Amount = CalculateFinalValue(ProtoAbilityEffectParameter.Amount, GetMainEffectAmount());
            Duration = CalculateFinalValue(ProtoAbilityEffectParameter.Duration, GetMainEffectDuration());
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            var targetIds = GetTargetUnitIdsContainer();
            if (Radius.IsGreaterThanZero)
            {
                PrepareQueryForInvoke(sim, args);
                if (!QueryGetObjectsInCells(sim, args, Radius * sim.ScaleAOERange))
                {
                    return false;
                }
            }

            AddTargetToTargetUnitIdsContainer(sim, args);
            bool changed = false;
            foreach (int id in targetIds)
            {
                RTSBattleObject target = sim.InstanceTable.GetUnitIfAlive(id);
                // Units without a stat modifier set can't take the change and are skipped.
                if (target == null || target.StatModifiers == null)
                {
                    continue;
                }

                // A chance of one or more applies without a draw, so the random stream advances
                // only for partial chances. For example, with a chance of 0.25, a draw of 0.6
                // skips the unit and a draw of 0.1 applies the modifier.
                if (mProtoStatMod.StatModChance < FixedPointNumber.One && sim.Rand.NextFPN >= mProtoStatMod.StatModChance)
                {
                    continue;
                }

                UnitStatModifier modifier = new UnitStatModifier(mProtoStatMod.StatType, Amount, mProtoStatMod.Relativity);
                int token = target.StatModifiers.AddModifier(modifier);
                // A token of -1 means the modifier was not added, and nothing else is done for
                // that unit.
                if (token == -1)
                {
                    continue;
                }

                if (mProtoStatMod.StatType == UnitStatType.Hitpoints)
                {
                    // A hitpoint modifier can leave current health above the new maximum, so
                    // health is clamped right after the add.
                    target.LimitHPByMaxHP();
                }

                if (mProtoStatMod.MaxOutHP)
                {
                    target.MaxOutHP();
                }

                EffectLifeTimeHandle handle = BuildLifeTimeHandle(sim, args, Duration > TimeSpan.Zero ? sim.GameTimerCreate(Duration) : RTSSimulation.cInvalidGameTime);
                sim.UxEventTemporaryStatChangeStarted(target, this, token, modifier, target.StatModifiers.GetCurrentValue(mProtoStatMod.StatType), handle);
                if (Duration > TimeSpan.Zero)
                {
                    // No callback is set for a non-positive Duration, so the modifier stays for
                    // good.
                    sim.TimerManager.DelayedCallback(Duration, RemoveModifier, new ModifierParams { Sim = sim, UnitId = id, Token = token, Effect = this });
                }

                changed = true;
            }

            CleanupQueryAfterInvoke();
            return changed;
        }

        private static void RemoveModifier(ModifierParams args)
        {
            RTSBattleObject target = args.Sim.InstanceTable.GetUnitIfAlive(args.UnitId);
            // The unit may be gone, or the modifier may already have been removed; in either case
            // neither the clamp nor the finished event happens.
            if (target == null || target.StatModifiers == null || !target.StatModifiers.RemoveModifier(args.Token))
            {
                return;
            }

            target.LimitHPByMaxHP();
            args.Sim.UxEventTemporaryStatChangeFinished(target, args.Effect, args.Token);
        }

        private struct ModifierParams
        {
            public RTSBattleSim Sim;
            public int UnitId;
            public int Token;
            public UnitStatModEffect Effect;
        }
    }
}
