using System.IO;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A chance from 0 (never) to 1 (always). Only a chance strictly between draws from the
    /// random stream, so certain and impossible chances leave the stream untouched.
    /// </summary>
    public struct RandomChanceData : IStreamSerializable
    {
        /// <summary>
        /// The outcome of a roll and the value drawn (zero when nothing was drawn).
        /// </summary>
        public struct RollOutcome
        {
            public RandomChanceRollResult Result;
            public FixedPointNumber Value;
        }

        public FixedPointNumber Chance;

        public RandomChanceData(FixedPointNumber chance)
        {
            Chance = chance;
        }

        public static RandomChanceData One
        {
            get { return new RandomChanceData(FixedPointNumber.One); }
        }

        public static RandomChanceData Zero
        {
            get { return new RandomChanceData(FixedPointNumber.Zero); }
        }

        /// <summary>
        /// Draws a value in [0, 1) and hits when it is below the chance.
        /// </summary>
        public RollOutcome Roll(EVVONEX.Core.Random rand)
        {
            RollOutcome outcome = new RollOutcome();
            if (Chance <= FixedPointNumber.Zero)
            {
                outcome.Result = RandomChanceRollResult.Zero;
                return outcome;
            }

            if (Chance >= FixedPointNumber.One)
            {
                outcome.Result = RandomChanceRollResult.Certain;
                return outcome;
            }

            outcome.Value = rand.NextFPN;
            outcome.Result = outcome.Value < Chance ? RandomChanceRollResult.RollHit : RandomChanceRollResult.RollMiss;
            return outcome;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Chance);
        }

        public void Load(BinaryReader reader)
        {
            Chance = reader.Read<FixedPointNumber>();
        }
    }
}
