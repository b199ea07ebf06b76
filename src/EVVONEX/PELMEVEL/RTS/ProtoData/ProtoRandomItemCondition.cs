/*
 * Holds one extra gate on a random roll and evaluates lists of such gates. Each condition compares
 * player level, temple level or leaderboard tier against IntegerValue0, and its operator says how
 * it joins the condition before it. EvaluateAll reads the list as And groups separated at each Or,
 * and returns true as soon as one group holds. Once a condition in a group fails, it jumps past
 * the rest of that group.
 */
using EVVONEX.Core;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    //------------------------------------------------------------------------------
    // An extra condition that must be met before we can roll on a random table
    public class ProtoRandomItemCondition : IStreamSerializable
    {
        // = FIELDS ====================================

        public ProtoRandomItemConditionOperator ConditionOperator;
        public ProtoRandomItemConditionType     ConditionType;
        public int                              IntegerValue0;

        // = FUNCTIONS =================================

        //------------------------------------------------------
        // Constructor
        public ProtoRandomItemCondition()
        {
        }

        // = Save and Load =============================

        //------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            // Writes operator, type and value in this order, which is the order Load reads them
            // back.
            writer.WritePositiveInt32((int)ConditionOperator);
            writer.WritePositiveInt32((int)ConditionType);
            writer.WritePositiveInt32(IntegerValue0);
        }

        //------------------------------------------------------
        public void Load(BinaryReader reader)
        {
            ConditionOperator   =   (ProtoRandomItemConditionOperator)reader.ReadPositiveInt32();
            ConditionType       =   (ProtoRandomItemConditionType)reader.ReadPositiveInt32();
            IntegerValue0       =   reader.ReadPositiveInt32();
        }

        // = PRIVATE FUNCTIONS =========================

        private bool ShouldShortCircuit(bool prevResult)
        {
            switch(ConditionOperator)
            {
                // Evaluation stops only for an And that follows a failed result; Or and any other
                // operator never stop it.
                case ProtoRandomItemConditionOperator.And:
                    if(!prevResult)
                    {
                        return true;
                    }
                    break;

                case ProtoRandomItemConditionOperator.Or:
                    break;
            }
            return false;
        }

        private bool Evaluate(RandomTableRoller roller)
        {
            switch (ConditionType)
            {
                case ProtoRandomItemConditionType.PlayerLevel:
                    // Without a player rank, the level test counts as not met rather than being
                    // evaluated.
                    if (roller.PlayerRank != null)
                    {
                        return roller.PlayerRank.Level >= IntegerValue0;
                    }
                    break;

                case ProtoRandomItemConditionType.TempleLevel:
                    return roller.Sim.GetTempleLevel() >= IntegerValue0;

                // The three leaderboard types compare the sim's tier as at least, exactly, and at
                // most the stored tier.
                case ProtoRandomItemConditionType.MinLeaderboardTier:
                    return roller.Sim.GetLeaderboardTier() >= IntegerValue0;

                case ProtoRandomItemConditionType.ExactLeaderboardTier:
                    return roller.Sim.GetLeaderboardTier() == IntegerValue0;

                case ProtoRandomItemConditionType.MaxLeaderboardTier:
                    return roller.Sim.GetLeaderboardTier() <= IntegerValue0;
            }
            // Any other condition type counts as not met.
            return false;
        }

        private static int FindNextOrIndex(List<ProtoRandomItemCondition> conds, int condCursor)
        {
            // Searches strictly after the cursor and returns -1 when no Or follows.
            for (int i = condCursor + 1; i < conds.Count; ++i)
            {
                ProtoRandomItemCondition cond = conds[i];
                if (cond.ConditionOperator == ProtoRandomItemConditionOperator.Or)
                {
                    return i;
                }
            }
            return -1;
        }

        // = PUBLIC STATIC FUNCTIONS ===================
        public static bool EvaluateAll(RandomTableRoller roller, List<ProtoRandomItemCondition> conds)
        {
            bool result = true;
            // A null or empty list places no restriction on the roll.
            if (conds == null || conds.Count == 0)
            {
                return result;
            }
            for (int i = 0; i < conds.Count; ++i)
            {
                bool prevResult = result;
                ProtoRandomItemCondition cond = conds[i];
                // A true result reaching an Or means the group before it held, so the whole list
                // holds.
                if (prevResult && i > 0 && cond.ConditionOperator == ProtoRandomItemConditionOperator.Or)
                {
                    break;
                }
                if (prevResult == false && cond.ConditionOperator != ProtoRandomItemConditionOperator.Or)
                {
                    // Example: with [A false, B And, C Or true], B is skipped and C's result,
                    // true, is returned. With [A false, B And] and no Or left, evaluation stops at
                    // B and returns false.
                    int orIndex = FindNextOrIndex(conds, i);
                    if (orIndex != -1)
                    {
                        // we want to jump to the next OR index, but make sure it actually succeeds
                        i = orIndex - 1;
                        continue; // go directly back to the end of the loop to make sure we don't miss short-circuiting
                    }
                }
                if (cond.ShouldShortCircuit(prevResult))
                {
                    result = false;
                    break;
                }
                result = cond.Evaluate(roller);
            }
            return result;
        }
    }
}
