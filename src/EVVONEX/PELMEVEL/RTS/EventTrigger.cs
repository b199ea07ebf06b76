using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Triggers the sim adds after the data's ability triggers (their bits in an ability's
    /// triggers follow the data's).
    /// </summary>
    public enum EventTrigger
    {
        /// <summary>
        /// A spell whose effect is picked by a roll of the dice.
        /// </summary>
        DiceRollSpell = (int)ProtoAbility.AbilityTrigger.cMaxCount,
    }
}
