using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Stun kinds the sim adds after the data's StunEffectType ones (their bits in the stun
    /// immunities follow the data's).
    /// </summary>
    public enum EStunEffectType
    {
        DaedalusLightning = (int)StunEffectType.cMaxCount,
    }
}
