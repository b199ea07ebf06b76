namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The battle's event types as int constants, for the UX's switch on RTSSimEvent.Type. Each
    /// mirrors an RTSBattleSim.SimEvent; AddCard and CooldownStart are raised by the UX itself.
    /// </summary>
    public static class RTSEventType
    {
        public const int SummonUnit = (int)RTSBattleSim.SimEvent.SummonUnit;
        public const int UnitDied = (int)RTSBattleSim.SimEvent.Die;
        public const int Attack = (int)RTSBattleSim.SimEvent.Attack;
        public const int AbilityCast = (int)RTSBattleSim.SimEvent.AbilityCast;
        public const int BattleStarGained = (int)RTSBattleSim.SimEvent.StarGained;
        public const int UserActivatedAbilityResult = (int)RTSBattleSim.SimEvent.InvokeUserActivatedAbilityFailure;
        public const int ManaRushAvailable = (int)RTSBattleSim.SimEvent.BattleManaRush;
        public const int BattleEndingSoonCanBePredicted = (int)RTSBattleSim.SimEvent.BattleEndingDueToIdleUnits;
        public const int AddCard = (int)RTSBattleSim.SimEvent.cMaxCount;
        public const int CooldownStart = (int)RTSBattleSim.SimEvent.cMaxCount + 1;
    }
}
