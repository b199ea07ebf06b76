namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Team helpers: the index of a team in per-team arrays and bit sets, and the other side.
    /// </summary>
    public static class TeamExtensions
    {
        /// <summary>
        /// Attacker 0, Defender 1; teams with no side (None, Neutral) have no index.
        /// </summary>
        public static int ToBitIndex(this Team team)
        {
            if (team == Team.None)
            {
                BFDebug.Assert("ToBitIndex of {0}", team);
            }

            return (int)team;
        }

        public static Team GetOpposingTeam(Team team)
        {
            switch (team)
            {
                case Team.Attacker:
                    return Team.Defender;
                case Team.Defender:
                    return Team.Attacker;
            }

            return Team.None;
        }
    }
}
