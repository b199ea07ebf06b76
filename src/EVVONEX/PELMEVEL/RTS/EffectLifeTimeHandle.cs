using System;
using EVVONEX.Core.Math;


namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A handle that represents the expiration of an effect.
    /// </summary>
    public struct EffectLifeTimeHandle
    {
        #region Fields (3) 
        /// <summary>
        /// Exactly one source is active. The unit id and game time mean something only for the Unit
        /// and Time sources.
        /// </summary>
        private EffectLifeTimeSource mExpirationSource; // Where the expiration value is based
        private int mExpirationUnitId;  // If dependent on a unit
        private TimeSpan mExpirationGameTime; // Game time at which it expires
        #endregion Fields 

        #region Properties (7) 
        /// <summary>
        /// Gets The type of expiration strategy to be used (Time, Unit, Null, Indefinite)
        /// </summary>
        public EffectLifeTimeSource ExpirationSource
        {
            get { return mExpirationSource; }
        }

        /// <summary>
        /// Gets The expiration unit id
        /// </summary>
        public int ExpirationUnitId
        {
            get { return mExpirationUnitId; }
        }

        /// <summary>
        /// Gets or sets The expiration based on game time (not logical timestamps).
        /// </summary>
        public TimeSpan ExpirationGameTime
        {
            get { return mExpirationGameTime; }
            // Setting this does not change the source, so setting it on a handle that is not Time
            // has no effect on expiry.
            set { mExpirationGameTime = value;}
        }

        /// <summary>
        /// Gets if this is a null timer
        /// </summary>
        public bool IsNull
        {
            get { return mExpirationSource == EffectLifeTimeSource.Invalid; }
        }

        public bool IsNotNull
        {
            get {return mExpirationSource != EffectLifeTimeSource.Invalid; }
        }

        /// <summary>
        /// Gets if this handle lasts until the end of the simulation
        /// </summary>
        public bool LastsUntilEndOfSim
        {
            get { return mExpirationSource == EffectLifeTimeSource.Indefinite; }
        }

        /// <summary>
        /// Gets If game time value is valid
        /// </summary>
        public bool GameTimeIsValid
        {
            // A Time handle is also checked against the timer's own validity before it can expire.
            get { return mExpirationSource == EffectLifeTimeSource.Time && mExpirationGameTime.GameTimerIsValid(); }
        }

        /// <summary>
        /// Gets If Unit dependent is valid
        /// </summary>
        public bool UnitIdIsValid
        {
            get { return mExpirationSource == EffectLifeTimeSource.Unit && mExpirationUnitId != -1; }
        }
        #endregion Properties 

        #region Methods (5) 
        #region Operator Overloads 
        public override string ToString()
        {
            switch (mExpirationSource)
            {
                case EffectLifeTimeSource.Time:
                    return mExpirationGameTime.ToString();

                case EffectLifeTimeSource.Unit:
                    return string.Format("WhenUnitDies(#{0})", mExpirationUnitId);

                case EffectLifeTimeSource.Indefinite:
                    return "INDEFINITE";

                case EffectLifeTimeSource.Invalid:
                default:
                    return "NULL";
            }
        }
        #endregion Operator Overloads 

        /// <summary>
        /// Returns true if this has expired.
        /// </summary>
        /// <param name="sim">BattleSim from which this was created</param>
        public bool HasExpired(RTSBattleSim sim)
        {
            switch (mExpirationSource)
            {
                case EffectLifeTimeSource.Time:
                    return GameTimeIsValid && mExpirationGameTime.GameTimerHasFinished(sim);

                case EffectLifeTimeSource.Unit:
                    // A unit that has left the instance table counts the same as a dead one, so
                    // the effect ends.
                    var unit = sim.InstanceTable.GetUnitByInstanceID(mExpirationUnitId);
                    if (unit == null)
                        return true;

                    if (unit.IsDead)
                        return true;

                    return false;

                case EffectLifeTimeSource.Indefinite:
                    return false;

                case EffectLifeTimeSource.Invalid:
                default:
                    // An invalid or unknown source counts as already expired.
                    return true;
            }
        }

        /// <summary>
        /// Returns true only if handle is not null AND has expired
        /// </summary>
        public bool IsNotNullAndHasExpired(RTSBattleSim sim)
        {
            // This differs from HasExpired, which returns true for a null handle.
            if (IsNull)
                return false;

            return HasExpired(sim);
        }
        #endregion Methods 

        #region Static Constructors 
        /// <summary>
        /// Returns a null handle (not associated with any source and has already expired)
        /// </summary>
        public static EffectLifeTimeHandle Null
        {
            get {
                return new EffectLifeTimeHandle()
                {
                    mExpirationSource = EffectLifeTimeSource.Invalid, 
                    mExpirationUnitId = -1,
                    mExpirationGameTime = RTSSimulation.cInvalidGameTime,
                };
            }
        }

        /// <summary>
        /// Returns a handle that lasts until the end of the simulation
        /// </summary>
        public static EffectLifeTimeHandle Indefinite
        {
            get
            {
                return new EffectLifeTimeHandle()
                {
                    mExpirationSource = EffectLifeTimeSource.Indefinite,
                    mExpirationUnitId = -1,
                    mExpirationGameTime = RTSSimulation.cInvalidGameTime,
                };
            }
        }

        public static EffectLifeTimeHandle FromGameTime(TimeSpan expirationGameTime)
        {
            // Start from Null so that an invalid game time or a unit id of -1 gives back a null
            // handle instead of a half-filled one.
            var result = Null;
            if (expirationGameTime.GameTimerIsValid())
            {
                result.mExpirationSource = EffectLifeTimeSource.Time;
                result.mExpirationGameTime = expirationGameTime;
            }

            return result;
        }
        public static EffectLifeTimeHandle FromUnit(RTSBattleSim sim, int unitId)
        {
            var result = Null;
            if (unitId != -1)
            {
                result.mExpirationSource = EffectLifeTimeSource.Unit;
                result.mExpirationUnitId = unitId;
            }

            return result;
        }
        #endregion Static Constructors 
    }
}
