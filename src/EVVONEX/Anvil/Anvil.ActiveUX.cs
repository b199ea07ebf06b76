using EVVONEX.UX.RTS;

namespace EVVONEX.Anvil
{
    public static partial class Anvil
    {
        /// <summary>
        /// The view mode the client is in, set when the town or a battle is shown.
        /// </summary>
        public static RTSBaseModeUX ActiveUX { get; set; }
    }
}
