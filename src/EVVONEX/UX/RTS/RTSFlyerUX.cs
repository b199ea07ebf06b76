using EVVONEX.Core.Math;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// Flies a unit's visual: the sim does not set a flyer's position, the visual flies after the
    /// unit's sim position at its altitude and turns the way it flies.
    /// </summary>
    public class RTSFlyerUX
    {
        /// <summary>
        /// World units a flyer covers per second.
        /// </summary>
        private const float cFlySpeed = 4f;

        public void Update(RTSBattleObjectUX ux, RTSBattleModeUX battleUX)
        {
            if (ux == null || ux.Visual == null || ux.Unit == null || battleUX == null || battleUX.TerrainVisual == null)
            {
                return;
            }

            Vector3 target = battleUX.TerrainVisual.GridToLocalPosition(ux.Unit.Position.ToVector2());
            if (ux.ProtoUnitUx != null && ux.ProtoUnitUx.Altitude != FixedPointNumber.NegativeOne)
            {
                target.y = ux.ProtoUnitUx.Altitude.ToFloat();
            }

            Transform transform = ux.Visual.transform;
            Vector3 step = target - transform.localPosition;
            float maxMove = cFlySpeed * Time.deltaTime;
            if (step.magnitude <= maxMove)
            {
                transform.localPosition = target;
                return;
            }

            transform.localPosition += step.normalized * maxMove;
            Vector3 heading = new Vector3(step.x, 0f, step.z);
            if (heading.sqrMagnitude > 1E-06f)
            {
                transform.localRotation = Quaternion.LookRotation(heading);
            }
        }
    }
}
