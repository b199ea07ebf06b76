using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// How full the player's rank bar is with this much XP (0 to 1): the part of the way from the
    /// player's current rank to the next one. XP past the next rank fills the bar; at the top rank
    /// it is full.
    /// </summary>
    public static float GetRankSliderValue(RTSBuilderSim sim, int xp)
    {
        ProtoPlayerRank rank = sim.PlayerRank;
        ProtoPlayerRank next = RTSData.LoadedData.GetNextPlayerRankForXp(rank.RequiredXp);
        if (next == null || next.RequiredXp <= rank.RequiredXp)
        {
            return 1f;
        }
        return Mathf.Clamp01((float)(xp - rank.RequiredXp) / (next.RequiredXp - rank.RequiredXp));
    }
}
