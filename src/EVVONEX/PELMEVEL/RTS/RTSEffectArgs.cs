/*
 * Carries the inputs of one effect invocation: trigger, source ability, source and target ids, a
 * target position and a spare value. Both constructors are private, so instances come from Empty,
 * Clone or CloneIfNotEqualToTarget. The getters turn the stored ids into sim objects, with -1
 * meaning no unit.
 */
using System;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RTSEffectArgs
    {
        /// <summary>
        /// Extra number from the caller; the damage effect multiplies it by its revenge percentage.
        /// </summary>
        public FixedPointNumber          Value1;
        public ProtoAbility.AbilityTrigger Trigger         = ProtoAbility.AbilityTrigger.Invalid;
        public RTSAbilityHandle          SourceAbilityHandle = RTSAbilityHandle.Null;
        public Int32                     SourceId           = -1;
        public Int32                     TargetId           = -1;
        /// <summary>
        /// Position rounded to 16-bit integer coordinates; NegativeOne means none is stored.
        /// </summary>
        public Vec2i16                   TargetPosition     = Vec2i16.NegativeOne;
        public Int32                     CastNumber         = -1;
        
        private RTSEffectArgs()
        {
        }

        private RTSEffectArgs(RTSEffectArgs other)
        {
            Trigger = other.Trigger;
            SourceAbilityHandle = other.SourceAbilityHandle;
            SourceId = other.SourceId;
            TargetId = other.TargetId;
            TargetPosition = other.TargetPosition;
            Value1 = other.Value1;
        }

        /// <summary>
        /// Stores the id and the rounded center of obj, or clears both when obj is null.
        /// </summary>
        public void SetTarget(RTSBattleObject obj)
        {
            if (obj == null)
            {
                TargetId       = -1;
                TargetPosition = Vec2i16.NegativeOne;
            }
            else
            {
                TargetId       = obj.InstanceID;
                TargetPosition = obj.CenterPoint.ToVec2i16();
            }
        }

        public RTSEffectArgs Clone()
        {
            return new RTSEffectArgs(this);
        }

        /// <summary>
        /// Returns this same instance when the target already matches, so changing the result also
        /// changes the original. Otherwise the copy drops the stored position, which leaves
        /// GetTargetCenterOfEffect to look up the new target's center by id.
        /// </summary>
        public RTSEffectArgs CloneIfNotEqualToTarget(Int32 targetId)
        {
            if (TargetId == targetId)
            {
                return this;
            }
            
            return new RTSEffectArgs(this)
            {
                TargetId = targetId,
                TargetPosition = Vec2i16.NegativeOne
            };
        }

        /// <summary>
        /// Builds a new instance on every read, so callers can fill it in without affecting others.
        /// </summary>
        public static RTSEffectArgs Empty
        {
            get { return new RTSEffectArgs(); }
        }

        /// <summary>
        /// An ability whose handle is null is treated the same as no ability.
        /// </summary>
        public void SetSourceAbility(RTSAbility ability)
        {
            if (ability == null || ability.Handle.IsNull)
            {
                ability = null;
            }
            
            if (ability == null)
            {
                SourceAbilityHandle = RTSAbilityHandle.Null;
                return;
            }
            
            SourceAbilityHandle = ability.Handle;
        }
        
        /// <summary>
        /// If the target can still be found by id, its current center wins over the stored
        /// position, so a moving target is tracked. Otherwise the stored position, which may be
        /// NegativeOne, is returned.
        /// </summary>
        public FVector2 GetTargetCenterOfEffect(RTSSimulation sim)
        {
            FVector2 targetPosition = TargetPosition.ToFVector2();
            
            if (TargetId != -1)
            {
                RTSSimObject tar = sim.InstanceTable.GetSimObjectByInstanceID(TargetId);
                
                if (tar != null)
                {
                    targetPosition = tar.CenterPoint;
                }
            }
            return targetPosition;
        }
        
        public FVector2 GetSourceCenterOfEffect(RTSSimulation sim)
        {
            FVector2 sourcePosition = TargetPosition.ToFVector2();
            if (SourceId != -1)
            {
                RTSSimObject src = sim.InstanceTable.GetSimObjectByInstanceID(SourceId);
                
                if (src != null)
                {
                    sourcePosition = src.CenterPoint;
                }
            }
            return sourcePosition;
        }

        /// <summary>
        /// Returns null for a null sim or a -1 id; otherwise returns whatever the instance table
        /// gives for the id.
        /// </summary>
        public RTSBattleObject GetSource(RTSBattleSim sim)
        {
            if (sim == null || SourceId == -1)
            {
                return null;
            }
            
            RTSBattleObject source = sim.InstanceTable.GetUnitByInstanceID(SourceId);
            return source;
        }

        public RTSBattleObject GetAliveSource(RTSBattleSim sim)
        {
            RTSBattleObject source = GetSource(sim);
            if (source == null || source.IsDead)
            {
                return null;
            }
            
            return source;
        }

        public RTSBattleObject GetTarget(RTSBattleSim sim)
        {
            if (sim == null || TargetId == -1)
            {
                return null;
            }
            
            RTSBattleObject target = sim.InstanceTable.GetUnitByInstanceID(TargetId);
            return target;
        }

        public RTSBattleObject GetAliveTarget(RTSBattleSim sim)
        {
            RTSBattleObject target = GetTarget(sim);
            
            if (target == null || target.IsDead)
            {
                return null;
            }
            
            return target;
        }
    }
}
