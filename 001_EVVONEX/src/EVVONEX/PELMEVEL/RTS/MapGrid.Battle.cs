namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class MapGrid
    {
        private RTSGridPather mPather;

        /// <summary>
        /// The path finder over this grid (made on first use).
        /// </summary>
        public RTSGridPather Pather
        {
            get
            {
                if (mPather == null)
                {
                    mPather = new RTSGridPather(this);
                }

                return mPather;
            }
        }
    }
}
