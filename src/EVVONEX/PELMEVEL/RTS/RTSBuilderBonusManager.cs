using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Bonuses the town's socketed boost card gives to its economy.
    /// </summary>
    public static class RTSBuilderBonusManager
    {
        /// <summary>
        /// The fraction added on top of a resource's production and harvests (0.5 means +50%):
        /// the socketed boost card's amount when it affects the resource (or every resource),
        /// zero otherwise.
        /// </summary>
        public static FixedPointNumber GetResourceModifier(RTSBuilderSim builderSim, RTSResource resource)
        {
            if (builderSim == null || builderSim.BoostCard.IsNull || builderSim.CardManager == null)
            {
                return FixedPointNumber.Zero;
            }

            RTSCardInstanceData card = builderSim.CardManager.GetInstance(builderSim.BoostCard);
            ProtoEconomicBoost boost = card != null ? card.GetAssociatedProtoBoost() : null;
            if (boost == null)
            {
                return FixedPointNumber.Zero;
            }

            if (boost.ResourcesToAffect.Contains(resource) || boost.ResourcesToAffect.Contains((RTSResource)RTSData.cRTSResource.Full))
            {
                return boost.Amount;
            }

            return FixedPointNumber.Zero;
        }
    }
}
