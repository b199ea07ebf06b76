using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Team helpers: the index of a team in per-team arrays and bit sets, the other side, and how
    /// two teams (or an object and a team) relate.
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

        /// <summary>
        /// Same side: Ally; a side against the other: Enemy; no side on either end: Neutral.
        /// </summary>
        public static RelationType GetRelationship(this Team myTeam, Team otherTeam)
        {
            if (myTeam == Team.None || otherTeam == Team.None)
            {
                return RelationType.Neutral;
            }

            return myTeam == otherTeam ? RelationType.Ally : RelationType.Enemy;
        }

        /// <summary>
        /// Whether the relation of the two teams is one of relationTypes (Any accepts all).
        /// </summary>
        public static bool TestRelation(this BitVector32 relationTypes, Team myTeam, Team otherTeam)
        {
            if (relationTypes[(int)RelationType.Any])
            {
                return true;
            }

            return relationTypes[(int)GetRelationship(myTeam, otherTeam)];
        }

        /// <summary>
        /// A query's test: with no relation asked for, every object passes (an effect's query
        /// gets relations only from a target restriction); otherwise like the team test, and the
        /// object itself counts as Self (only when Self is asked for).
        /// </summary>
        public static bool TestRelation(BitVector32 relationTypes, Team teamToRelate, RTSSimObject selfObject, Team testTeam, RTSSimObject testObj)
        {
            if (relationTypes.Cardinality == 0)
            {
                return true;
            }

            if (selfObject != null && testObj == selfObject)
            {
                return relationTypes[(int)RelationType.Self] || relationTypes[(int)RelationType.Any];
            }

            return TestRelation(relationTypes, teamToRelate, testTeam);
        }
    }
}
