using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Stun kinds beyond the data's: kNone marks a stun of no kind, which no immunity stops.
    /// </summary>
    public static class UnitStunTypes
    {
        public const StunEffectType kNone = (StunEffectType)(-1);
    }
}
