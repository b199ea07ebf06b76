/*
 * Holds per-object obstruction state for the simulation: the owner, id, footprint size, wall flag,
 * a cached health estimate and how many attackers are engaging. The health estimate starts at -1
 * until OnSpawn or UpdateEstimatedHealth copies hitpoints from a battle object. Engage and
 * disengage calls are meant to be paired. The count stops at 0 and 255, asserting instead of
 * wrapping.
 */
namespace EVVONEX.PELMEVEL.RTS {
    using EVVONEX.Core.Math;

    public sealed class SimObjectDynamicObstructionData {
        #region Fields

        public const short cInvalidId = -1;

        private byte mAttackerCount;
        #endregion

        #region Public API
        public SimObjectDynamicObstructionData(RTSSimObject obj, short id) {
            this.Owner = obj;
            this.EstimatedHealth = FixedPointNumber.NegativeOne;
            this.Id = id;
            // Takes only the footprint's x extent, truncated to a byte. The owner must have a
            // ProtoBuilding.
            this.Size = (byte)obj.ProtoBuilding.Footprint.x;
            this.IsWall = obj.IsWall;
        }

        public RTSSimObject Owner {
            get;
            private set;
        }

        public FixedPointNumber EstimatedHealth {
            get;
            private set;
        }

        public short Id {
            get;
            private set;
        }

        public byte Size {
            get;
            private set;
        }

        public int NumberOfAttackers {
            get {
                return this.mAttackerCount;
            }
        }

        public bool IsWall {
            get;
            private set;
        }

        /// <summary>
        /// Splits the health across the attackers plus one. Example: health 90 with 2 attackers
        /// gives 30. With no attackers the raw estimate is returned, including -1 before any
        /// update.
        /// </summary>
        public FixedPointNumber EstimatedHealthFactoringAttackers {
            get {
                FixedPointNumber estimate = this.EstimatedHealth;
                if (this.NumberOfAttackers > 0) {
                    estimate /= this.NumberOfAttackers + 1;
                }

                return estimate;
            }
        }

        public override string ToString() {
            return string.Format("{0} - {1}, {2}", this.Id, this.Owner, this.NumberOfAttackers);
        }

        public void OnSpawn(RTSSimulation sim) {
            this.UpdateEstimatedHealth();
        }

        public void UpdateEstimatedHealth() {
            // Owners that are not battle objects keep their previous estimate.
            RTSBattleObject battle = this.Owner as RTSBattleObject;
            if (battle == null) {
                return;
            }

            this.EstimatedHealth = battle.Hitpoints;
        }

        public void OnAttackerEngaging(RTSSimObject attacker) {
            // The byte count is capped at 255, and further engagements are dropped after the
            // assert.
            if (this.mAttackerCount == byte.MaxValue) {
                BFDebug.Assert("mAttackerCount overflow on {0} while handling {1}", this.Owner, attacker);
                return;
            }

            ++this.mAttackerCount;
        }

        public void OnAttackerDisengaging(RTSSimObject attacker) {
            // A disengage with no attackers recorded is ignored after asserting, so the count
            // never goes negative.
            if (this.mAttackerCount == 0) {
                BFDebug.Assert("mAttackerCount underflow on {0} while handling {1}", this.Owner, attacker);
                return;
            }

            --this.mAttackerCount;
        }
        #endregion
    }
}
