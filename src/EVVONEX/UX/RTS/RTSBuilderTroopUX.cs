using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// A troop shown in the town. Its attack animation's events play the projectile and ground
    /// effect of the unit's primary attack, as in battle. No battle sim stands behind it, so the
    /// shot goes where the troop faces, as far as the unit's attack range, and flies on frame time.
    /// </summary>
    public class RTSBuilderTroopUX : RTSBuilderObjectUX
    {
        /// <summary>
        /// Animation event: fires projectile number projectileNumber of the attack from the
        /// troop's launch point to its aim point. Each projectile after the first lands HitDelay
        /// later, as in battle.
        /// </summary>
        public void SpawnProjectile(int projectileNumber)
        {
            ProtoAbility ability;
            ProtoAbilityUx abilityUx;
            if (!GetAttack(out ability, out abilityUx))
            {
                return;
            }

            string projectileName = abilityUx.ProjectileFx;
            if (string.IsNullOrEmpty(projectileName))
            {
                return;
            }

            // The sim's hit delay: distance over projectile speed (a speed of zero hits at once).
            float flightTime = 0.0f;
            FixedPointNumber range = GetAttackRange();
            if (ability.ProjectileSpeed > FixedPointNumber.Zero)
            {
                flightTime = (range / ability.ProjectileSpeed).ToFloat();
            }

            ProtoAbilityDamageEffect damageEffect = ability.RootEffect as ProtoAbilityDamageEffect;
            if (damageEffect != null)
            {
                flightTime += (damageEffect.HitDelay * projectileNumber).ToFloat();
            }

            // A projectile that lands at once has no flight to show.
            if (flightTime <= 0.0f)
            {
                return;
            }

            GameObject projectile = InstantiateEffect(projectileName);
            if (projectile == null)
            {
                return;
            }

            Vector3 start = GetLaunchPosition(abilityUx.GetProjectileLaunchPoint(0));
            Vector3 end = GetAimPoint(range);
            float arcHeight = abilityUx.ProjectileArc.ToFloat();
            projectile.name = "Projectile_" + projectileName;
            projectile.transform.position = start;

            LeanTween.value(projectile, (float progress) => MoveProjectile(projectile, start, end, arcHeight, progress), 0.0f, 1.0f, flightTime)
                .setOnComplete(() => Destroy(projectile));
        }

        /// <summary>
        /// Animation event: plays the attack's ground effect on the ground at the troop's aim
        /// point.
        /// </summary>
        public void SpawnGroundFX(int projectileNumber)
        {
            ProtoAbility ability;
            ProtoAbilityUx abilityUx;
            if (!GetAttack(out ability, out abilityUx))
            {
                return;
            }

            // As in battle, the ground effect is named by the projectile effect.
            string effectName = abilityUx.ProjectileFx;
            if (string.IsNullOrEmpty(effectName))
            {
                return;
            }

            GameObject fx = InstantiateEffect(effectName);
            if (fx == null)
            {
                return;
            }

            Transform terrain = ParentBuilderUX.TerrainVisual.transform;
            Vector3 local = terrain.InverseTransformPoint(GetAimPoint(GetAttackRange()));
            local.y = 0.0f;
            fx.transform.SetParent(terrain, false);
            fx.transform.localPosition = local;
        }

        /// <summary>
        /// The unit's primary ability and its UX data; false when the troop is not in a town view
        /// with a visual, or the unit has no attack.
        /// </summary>
        private bool GetAttack(out ProtoAbility ability, out ProtoAbilityUx abilityUx)
        {
            ability = null;
            abilityUx = null;
            if (ParentBuilderUX == null || ParentBuilderUX.TerrainVisual == null || Visual == null || ProtoUnit == null)
            {
                return false;
            }

            ability = ProtoUnit.PrimaryAbility;
            if (ability == null)
            {
                return false;
            }

            abilityUx = ability.UxId.Proto as ProtoAbilityUx;
            return abilityUx != null;
        }

        /// <summary>
        /// The unit's longest attack range in sim units.
        /// </summary>
        private FixedPointNumber GetAttackRange()
        {
            FixedPointNumber min;
            FixedPointNumber max;
            ProtoUnit.GetAttackRange(out min, out max);
            return max > FixedPointNumber.Zero ? max : FixedPointNumber.Zero;
        }

        /// <summary>
        /// The point on the troop's ground that lies range sim units ahead of where its visual
        /// faces; the troop's own position when it faces straight up or down.
        /// </summary>
        private Vector3 GetAimPoint(FixedPointNumber range)
        {
            Vector3 origin = GetVisualPosition();
            Vector3 facing = Visual.transform.forward;
            facing.y = 0.0f;
            if (facing.sqrMagnitude < 0.00001f)
            {
                return origin;
            }

            float worldRange = range.ToFloat() * ParentBuilderUX.TerrainVisual.SimUnitsToWorldUnitsScale1D;
            return origin + facing.normalized * worldRange;
        }

        /// <summary>
        /// The world position of the named launch point on the visual, or the visual's own when it
        /// has no such point.
        /// </summary>
        private Vector3 GetLaunchPosition(string attachName)
        {
            GameObject attach = string.IsNullOrEmpty(attachName) ? null : Visual.gameObject.GetNamedChild(attachName);
            return attach != null ? attach.transform.position : GetVisualPosition();
        }

        /// <summary>
        /// Stands the projectile at progress (0 to 1) of its flight: on the line from start to end,
        /// raised by a sine arc that peaks at arcHeight midway, pointing the way it moves.
        /// </summary>
        private static void MoveProjectile(GameObject projectile, Vector3 start, Vector3 end, float arcHeight, float progress)
        {
            if (projectile == null)
            {
                return;
            }

            Vector3 position = Vector3.Lerp(start, end, progress);
            position.y += arcHeight * Mathf.Sin(Mathf.PI * progress);

            Transform projectileTransform = projectile.transform;
            Vector3 step = position - projectileTransform.position;
            if (step.sqrMagnitude > 1E-10f)
            {
                projectileTransform.rotation = Quaternion.LookRotation(step.normalized);
            }

            projectileTransform.position = position;
        }

        /// <summary>
        /// A copy of an effect prefab, or null when the prefab is missing.
        /// </summary>
        private static GameObject InstantiateEffect(string prefabName)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            return prefab != null ? Instantiate(prefab) : null;
        }
    }
}
