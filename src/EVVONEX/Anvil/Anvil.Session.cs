using EVVONEX.Session;

namespace EVVONEX.Anvil
{
    public static partial class Anvil
    {
        /// <summary>
        /// The player's connection to the game's server; null while the game runs without one.
        /// </summary>
        public static RTSSession Session { get; set; }
    }
}
