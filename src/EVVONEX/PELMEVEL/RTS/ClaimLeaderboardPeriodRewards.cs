/*
 * Builder command that claims the rewards of the previous PvP leaderboard period from results kept
 * in session data. BuilderRequirementsMet compares the requested period with both the stored
 * results and the simulation's current period. BuilderExecute claims the rewards and then clears
 * CanClaimLeaderboardRewards and IsResetPeriod.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class ClaimLeaderboardPeriodRewards : BuilderUserCommand
	{
		private int mPeriod = 0;
		
		private const ushort cVersion = 1;
		
		public ClaimLeaderboardPeriodRewards()
		{
		}
		
		public ClaimLeaderboardPeriodRewards (int period) {
			mPeriod = period;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors, List<string> requirementErrors = null)
		{
			if(builderSim.CanClaimLeaderboardRewards && builderSim.SessionData.ContainsKey("pvp_period_results"))
			{
				var results = builderSim.GetSessionData<Dictionary<string, object>>("pvp_period_results");
				
				// Null results let the command through, while results without a period key fail
				// without an error message.
				if(results == null){
					return true;
				}
				object periodString = null;
				if(results.TryGetValue("period",out periodString))
				{
					// The period is stored boxed as a long and must be unboxed as a long before it
					// is narrowed to int.
					var period = (int)((long)periodString);
					// Both must match: with CurrentPVPPeriod at 10, only a claim for period 9
					// whose results also say 9 passes.
					if(mPeriod != period || mPeriod != builderSim.CurrentPVPPeriod-1){
						errors.ConditionallyAdd("Cannot claim period that was not last period");
						return false;
					}
					
					return true;
				}
				else
				{
					return false;
				}
				
			}
			else
			{
				errors.ConditionallyAdd("Not ready to claim previous period yet");
				return false;
			}
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.ClaimPeriodRewardsFromSessionData();
			builderSim.CanClaimLeaderboardRewards = false;
			builderSim.IsResetPeriod = false;
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write7BitEncodedInt32(mPeriod);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
			mPeriod = reader.Read7BitEncodedInt32();
		}
	}
}
