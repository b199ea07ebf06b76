using System.Globalization;

namespace EVVONEX.PELMEVEL.RTS
{
    public abstract partial class SimulationReplay
    {
        /// <summary>
        /// The key a battle's replay is stored under on the server: its attacker, its defender and
        /// when it started, which together name one battle.
        /// </summary>
        public static string CalculateReplayKey(AttackRecord record)
        {
            if (record == null)
            {
                BFDebug.Assert("record != null");
                return null;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", record.AttackerInfo.BFID, record.DefenderInfo.BFID, record.StartTime.Ticks);
        }
    }
}
