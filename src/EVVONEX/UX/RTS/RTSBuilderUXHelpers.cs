using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// Builder actions shared by the editor and sandbox overlays.
    /// </summary>
    public static class RTSBuilderUXHelpers
    {
        /// <summary>
        /// Clears the town: every building is removed through the debug delete command (all buildings).
        /// </summary>
        public static void NukeBuilderWorld()
        {
            Anvil.Anvil.UxManager.ProcessBuilderCommand(new DebugDeleteBuildingCommand(DebugDeleteBuildingCommand.AllBuildings));
        }
    }
}
