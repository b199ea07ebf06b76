/*
 * Declares two internal classes that have no members and no behavior.
 */
using EVVONEX.Core.Localization;

namespace Assets.Source.PELMEVEL.RTS.Data
{
    internal class ProtoHarvestable
    {
    }

    internal class ProtoInteriorWallCost
    {
    }
}
