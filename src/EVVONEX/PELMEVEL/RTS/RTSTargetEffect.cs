using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Marks the target for the caster's side (a flare): its units go for it first.
    /// </summary>
    public sealed class RTSTargetEffect : RTSBaseEffect
    {
        public RTSTargetEffect(RTSAbility parentAbility, ProtoAbilityEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
        }

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject target = args.GetAliveTarget(sim);
            if (target == null)
            {
                return false;
            }

            sim.FlareAttackTarget = target;
            sim.UxEventSpawnFlare(target.CenterPoint, target.InstanceID);
            return true;
        }
    }
}
