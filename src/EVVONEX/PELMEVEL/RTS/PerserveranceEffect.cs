/*
 * Marks the cast's living target as immune to taunt, stun and knockback, and reports whether such
 * a target was found.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class PerserveranceEffect : RTSBaseEffect
    {
        public System.TimeSpan LifespanInSeconds;
        
        public PerserveranceEffect(RTSAbility parentAbility, ProtoAbilityPerserveranceEffect protoEffect) : base(parentAbility, protoEffect)
        {
        }
        
        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            var target = args.GetAliveTarget(sim);

            if (target == null)
            {
                return false;
            }
            
            // The flags are only set here; nothing in this class clears them again.
            target.ImmuneToTaunt = true;
            target.ImmuneToStun = true;
            target.ImmuneToKnockback = true;
            
            return true;
        }
    }
}
