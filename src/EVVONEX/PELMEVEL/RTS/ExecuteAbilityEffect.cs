/*
 * Makes the effect's living source schedule a second ability, which is resolved from the proto
 * when the effect is built. Execute returns true even when the source is gone.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ExecuteAbilityEffect : RTSBaseEffect
    {
        public ProtoAbility Ability;
        public System.TimeSpan TimeToAdd;

		public ExecuteAbilityEffect(RTSAbility parentAbility,
        						    ProtoAbilityExecuteAbilityEffect protoEffect) :
            base(parentAbility, protoEffect)
		{
			// The as cast leaves Ability null when the referenced proto is not a ProtoAbility.
			Ability = protoEffect.Ability.Proto as ProtoAbility;
		}

        protected override bool Execute(RTSBattleSim  sim,
                                        RTSEffectArgs args)
        {
            RTSBattleObject source = args.GetAliveSource(sim);

            if (source != null)
            {
            	source.ScheduleAbilityExecutedAbility(args, Ability);
            }

            return true;
        }
    }
}
