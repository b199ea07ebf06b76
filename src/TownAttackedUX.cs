using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;

/// <summary>
/// The town's look after an attack: buildings the attacker destroyed stand as wrecks (their
/// animator's Dead flag set) until restored. Restoring stands them up again; the town's sim data is
/// untouched, as an attack on the town never removes its buildings.
/// </summary>
public class TownAttackedUX
{
    private static readonly int cAnimIdDead = BFAnimatorUtils.StringToHash("Dead");

    /// <summary>
    /// Stands up every building of the town except the temple (a family naming "temple", as the
    /// battle screen tells it).
    /// </summary>
    public void RestoreAllNontempleBuildings(RTSBuildModeUX buildMode)
    {
        RestoreWhere(buildMode, proto => proto.Family == null || !proto.Family.Contains("temple"));
    }

    /// <summary>
    /// Stands up every building of the town made from the given proto.
    /// </summary>
    public void RestoreBuildings(RTSBuildModeUX buildMode, ProtoBuilding proto)
    {
        RestoreWhere(buildMode, p => p == proto);
    }

    /// <summary>
    /// Stands up the town's buildings (world objects with a building proto) whose proto passes.
    /// </summary>
    private static void RestoreWhere(RTSBuildModeUX buildMode, Func<ProtoBuilding, bool> which)
    {
        if (buildMode == null)
        {
            return;
        }

        foreach (RTSBaseObjectUX objectUX in buildMode.SimIDToUnityMap.Values)
        {
            var building = objectUX as RTSBuilderObjectUX;
            if (building == null)
            {
                continue;
            }

            ProtoBuilding proto = building.ProtoBuilding;
            if (proto != null && which(proto))
            {
                Restore(building);
            }
        }
    }

    private static void Restore(RTSBuilderObjectUX building)
    {
        var visual = building.Visual;
        if (visual == null)
        {
            return;
        }

        visual.gameObject.SetActive(true);
        building.SetAnimBool(cAnimIdDead, false);
    }
}
