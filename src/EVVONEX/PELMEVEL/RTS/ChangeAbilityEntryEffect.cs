/*
 * Changes the ability list of the living target according to the proto's operation, filtered by
 * optional unit tags. Only the Add operation does anything: it appends a runtime reference to the
 * configured ability.
 */
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using EVVONEX.Core.Collections;


namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class ChangeAbilityEntryEffect : RTSBaseEffectWithQuery
    {
        public ProtoAbilityChangeAbilityEntryEffect.ChangeOperation Operation;
        public ProtoAbility OperationAbility;
        /// <summary>
        /// The initializer is overwritten by the constructor, which copies the tags from the proto.
        /// </summary>
        public BitVector64 UnitTags = new BitVector64();

        #region Constructors (1) 

        public ChangeAbilityEntryEffect(RTSAbility parentAbility, ProtoAbilityChangeAbilityEntryEffect protoEffect)
            : base(parentAbility, protoEffect)
        {
            Operation = protoEffect.Operation;
            OperationAbility = protoEffect.Ability;
            UnitTags = protoEffect.UnitTags;
        }

        #endregion Constructors 

        #region Methods (1) 
        // Protected Methods (1) 

        protected override bool Execute(RTSBattleSim sim, RTSEffectArgs args)
        {
            RTSBattleObject target = args.GetAliveTarget(sim);
            // A dead or missing target makes the effect fail.
            if (target == null)
                return false;

            // An empty tag set means no filter; otherwise the target's proto must share at least
            // one tag with UnitTags.
            if (!UnitTags.IsAllClear)
            {
                // If doesn't pass the filter, then don't execute the effect
                if (target.ProtoUnit.Tags.And(UnitTags).IsAllClear)
                    return false;
            }

            // Operations other than Add and Remove fall through and report success without
            // changing anything.
            switch (Operation)
            {
                case ProtoAbilityChangeAbilityEntryEffect.ChangeOperation.Add:
                    // Add to the end of the list
                    target.AddAdditionalAbility(new RuntimeAbilityReference(OperationAbility, 1));
                    break;

                // Nothing to do.
                case ProtoAbilityChangeAbilityEntryEffect.ChangeOperation.Remove:
                    // Remove changes nothing and reports failure.
                    return false;
            }
            return true;
        }
        #endregion Methods 
    }
}
