using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// Touches on the battle map: a tap (a press released without dragging) casts the selected
    /// card on the cell under it; a drag belongs to the camera.
    /// </summary>
    public class RTSBattleInput : RTSBaseInput
    {
        /// <summary>
        /// Pixels a press may move and still count as a tap.
        /// </summary>
        private const float cTapSlop = 10f;

        private readonly RTSBattleModeUX mBattleMode;
        private Vector3 mDownPosition;
        private bool mDragged;

        public RTSBattleInput(RTSBattleModeUX battleMode)
        {
            mBattleMode = battleMode;
            ModeUX = battleMode;
        }

        public override void OnTouchDown(Vector3 position)
        {
            base.OnTouchDown(position);
            mDownPosition = position;
            mDragged = false;
        }

        public override void OnTouchMove(Vector3 position)
        {
            base.OnTouchMove(position);
            if (PointerDown && (position - mDownPosition).magnitude > cTapSlop)
            {
                mDragged = true;
            }
        }

        public override void OnTouchUp(Vector3 position)
        {
            bool tapped = PointerDown && !mDragged;
            base.OnTouchUp(position);
            if (!tapped)
            {
                return;
            }

            Vec2i16 cell;
            if (ScreenToCell(position, out cell))
            {
                mBattleMode.CastSelectedCard(cell);
            }
        }

        /// <summary>
        /// The map cell under a screen point: the camera's ray through it meets the ground (height
        /// 0) at a world point, which the terrain turns into grid coordinates (x and z).
        /// </summary>
        private bool ScreenToCell(Vector3 screenPosition, out Vec2i16 cell)
        {
            cell = Vec2i16.NegativeOne;
            BuilderTerrain terrain = mBattleMode.TerrainVisual;
            Camera camera = terrain != null ? terrain.ActiveCamera : null;
            if (camera == null)
            {
                return false;
            }

            Vector3 near = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 1f));
            Vector3 far = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 2f));
            Vector3 direction = far - near;
            if (Mathf.Abs(direction.y) < 1E-06f)
            {
                return false;
            }

            float distance = -near.y / direction.y;
            if (distance < 0f)
            {
                return false;
            }

            Vector3 grid = terrain.WorldToGridPosition(near + direction * distance);
            cell = new Vec2i16((int)System.Math.Floor(grid.x), (int)System.Math.Floor(grid.z));
            return mBattleMode.mBattleSim.Map.IsCellInGrid(cell);
        }
    }
}
